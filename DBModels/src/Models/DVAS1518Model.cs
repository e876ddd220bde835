/*
 * A subwoofer model with Height 0.640 and static IDs brand 0, type 5. Its view type comes from the
 * shared subwoofer lookup, called with these static IDs rather than instance values.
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
    internal class DVAS1518Model : DBSubSynopticObjectModel
    {
        public DVAS1518Model()
        {
            Height = 0.640;
        }

        /// <summary>
        /// Tipo di View da utilizzare
        /// </summary>
        public override Type BasePropertyViewType
        {
            get
            {
                return DBSubSynopticObjectModel.getBasePropertyViewType(TypeBrand, TypeTypeID);
            }
        }
                
        public static byte TypeBrand = 0;
        public static ushort TypeTypeID = 5;
    }
}
