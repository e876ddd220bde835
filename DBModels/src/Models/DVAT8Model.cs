/*
 * A three-way model built on DorroFenSynopticObjectModel, with an empty constructor and static IDs
 * brand 0, type 7. Its view type is resolved through the DorroFen lookup using these static IDs.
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
    internal class DVAT8Model : DorroFenSynopticObjectModel
    {
        public DVAT8Model()
        {
            
                     
        }

        /// <summary>
        /// Tipo di View da utilizzare
        /// </summary>
        public override Type BasePropertyViewType
        {
            get
            {
                return DorroFenSynopticObjectModel.GetBasePropertyViewType(TypeBrand, TypeTypeID);
            }
        }

        public static byte TypeBrand = 0;
        public static ushort TypeTypeID = 7;
    }
}
