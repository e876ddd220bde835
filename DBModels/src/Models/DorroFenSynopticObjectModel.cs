/*
 * Base for three-way speaker models. The constructor creates woofer, driver and midrange signal
 * models, a temperature is kept for each band, and only HPFPreset is saved.
 * GetBasePropertyViewType maps a brand and type ID to the registered assembly and type prefix and
 * returns the DorroFenSynopticObjectMultiView type inside it. Subclasses use it to override
 * BasePropertyViewType.
 */
using NorroVia.Models;
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace DBModels.Models
{
    [DataContract]
    internal class DorroFenSynopticObjectModel : DBSynopticObjectModel
    {
        public DorroFenSynopticObjectModel()
            : base()
        {
            
            Woofer = new AudioSignalModel();
            Driver = new AudioSignalModel();
            Midrange = new AudioSignalModel();
        }

        public AudioSignalModel Woofer
         {
             get;
             set;
         }

        public AudioSignalModel Driver
        {
            get;
            set;
        }

        public AudioSignalModel Midrange
        {
            get;
            set;
        }

        /// <summary>
        /// The temperatures, like the signal models, carry no [DataMember], so they are not saved.
        /// </summary>
        public short LFTemperature
        {
            get;
            set;
        }

        public short MFTemperature
        {
            get;
            set;
        }

        public short HFTemperature
        {
            get;
            set;
        }

        [DataMember]
        public byte HPFPreset
        {
            get;
            set;
        }

        /// <summary>
        /// Resolves Prefix + ".Views.DorroFenSynopticObjectMultiView" in the assembly registered for
        /// the brand and type. Assembly.GetType returns null when no such type exists.
        /// </summary>
        protected static Type GetBasePropertyViewType(byte BrandID, ushort TypeID)
        {
            String preFix = "";
            String assemblyName = TypeDataSource.GetAssemblyName(BrandID, TypeID);
            Assembly assembly = TypeDataSource.GetAssembly(assemblyName);

            // The prefix comes from the type entry and the assembly from the assembly-name lookup,
            // and both lookups use the same brand and type ID.
            TypeDataSource.TypeData foundItem = TypeDataSource.GetSpecificModelType(BrandID, TypeID);

            if (foundItem != null)
            {
                preFix = foundItem.Prefix + ".Views.DorroFenSynopticObjectMultiView";
            }
            return assembly.GetType(preFix);
        }
       
    }
}
