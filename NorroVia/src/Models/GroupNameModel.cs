/*
 * Serializable group number and display name; the name starts as the short name that
 * GroupNameManager gives for that number.
 */
using System.Runtime.Serialization;
using NorroVia.Utils;

namespace NorroVia.Models
{
	[DataContract]
	internal class GroupNameModel
	{
		/// <summary>
		/// Serialized through the private field, since Group has no setter.
		/// </summary>
		[DataMember]
		private int group;

		public int Group { get { return group; } }

		[DataMember]
		public string Name { get; set; }

		public GroupNameModel( int group ) {
			this.group = group;
            Name = GroupNameManager.GroupToShortName(group);
		}
	}
}
