/*
 * A subwoofer model with Height 0.640 and static IDs brand 0, type 4, plus a cardioid preset byte.
 * Its view type comes from the shared subwoofer lookup, called with these static IDs.
 */
using NorroVia.Models;
using System;
using System.Windows;
using System.Runtime.Serialization;
using System.Windows.Threading;
using DBModels.Views;
using NorroVia.ViewModels;

namespace DBModels.Models
{
    [DataContract]
    internal class DVAS2585Model : DBSubSynopticObjectModel
    {
        public DVAS2585Model()
        {
            Height = 0.640;
        }

        /// <summary>
        /// Not a [DataMember], unlike PresetDelay and PresetPhase in the base class, so it is not
        /// saved.
        /// </summary>
        public byte PresetCardioid
        {
            get;
            set;
        }

        public override Type BasePropertyViewType
        {
            get
            {
                return DBSubSynopticObjectModel.getBasePropertyViewType(TypeBrand, TypeTypeID);
            }
        }

        public static byte TypeBrand = 0;
        public static ushort TypeTypeID = 4;
    }
}
