/*
 * Base for subwoofer models. The constructor creates three signal models and sets IsSub, and only
 * the preset delay and phase bytes are saved; the signal models and temperatures are runtime
 * state. Subclasses override BasePropertyViewType by passing their static brand and type IDs to
 * getBasePropertyViewType, which finds the registered assembly and the view type under the type's
 * prefix.
 */
using NorroVia.Models;
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace DBModels.Models
{
    [DataContract] 
    internal class DBSubSynopticObjectModel : DBSynopticObjectModel 
    {
        public DBSubSynopticObjectModel() : base()
        {
            Subwoofer1 = new AudioSignalModel();
            XoverOut = new AudioSignalModel();
            Subwoofer2 = new AudioSignalModel();
            // IsSub comes from the base class, and true marks this model and its subclasses as
            // subwoofers.
            IsSub = true;
        }

        public AudioSignalModel Subwoofer1
        {
            get;
            set;
        }

        public AudioSignalModel XoverOut
        {
            get;
            set;
        }

        public AudioSignalModel Subwoofer2
        {
            get;
            set;
        }

        public short SUB1Temperature
        {
            get;
            set;
        }
        public short SUB2Temperature
        {
            get;
            set;
        }
        public short XOVERTemperature
        {
            get;
            set;
        }

        [DataMember]
        public byte PresetDelay
        {
            get;
            set;
        }

        [DataMember]
        public byte PresetPhase
        {
            get;
            set;
        }

        /// <summary>
        /// Same lookup as in DorroFenSynopticObjectModel but with the view name
        /// DBSubSynopticObjectMultiView. Subclasses call this lower-case name.
        /// </summary>
        protected static Type getBasePropertyViewType(byte BrandID, ushort TypeID)
        {
            String preFix = "";
            String assemblyName = TypeDataSource.GetAssemblyName(BrandID, TypeID);
            Assembly assembly = TypeDataSource.GetAssembly(assemblyName);

            TypeDataSource.TypeData foundItem = TypeDataSource.GetSpecificModelType(BrandID, TypeID);

            if (foundItem != null)
            {
                // Example: a prefix of DBModels yields the type name
                // DBModels.Views.DBSubSynopticObjectMultiView.
                preFix = foundItem.Prefix + ".Views.DBSubSynopticObjectMultiView";
            }
            return assembly.GetType(preFix);
        }

    }
}
