/*
 * Mutable group ID whose text form is "None" for 0 and otherwise the GroupNameManager short name.
 */
using NorroVia.Utils;

namespace NorroVia.Models
{
	internal class GroupType
	{
		private int id;
		public int ID { get { return id; } set { id = value; } }

		public GroupType()
		{
			id = 0;
		}

		public override string ToString()
		{
			if(id == 0)
				return "None";
			return GroupNameManager.GroupToShortName(id);
			
		}
	}
}
