using System;
using NorroVia.Models;
using System.Runtime.Serialization;

namespace DBModels.Models
{
    /// <summary>
    /// Base of every model of the plug-in. TypeDataSource.FindAssemblies creates each type of this
    /// namespace once, so it stays concrete with a public parameterless constructor; having no
    /// TypeBrand it is then skipped. The preset is saved with the workspace.
    /// </summary>
    [DataContract]
    internal class DBSynopticObjectModel : SynopticObjectModel
    {
        public DBSynopticObjectModel()
            : base()
        {
        }

        [DataMember]
        public byte Preset
        {
            get;
            set;
        }

        /// <summary>
        /// The detail view of a device is its &lt;Model&gt;Panel where the plug-in has one (e.g.
        /// DVAS30Panel), else the host's default.
        /// </summary>
        public override Type DetailViewType
        {
            get
            {
                return GetType().Assembly.GetType("DBModels.Views." + GetType().Name.Replace("Model", "Panel")) ?? base.DetailViewType;
            }
        }
    }
}
