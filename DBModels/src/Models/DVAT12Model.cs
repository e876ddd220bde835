/*
 * A data-contract model, derived from DorroFenSynopticObjectModel, that resolves its property view
 * type on each get from the static TypeBrand and TypeTypeID values.
 */
using System;
using System.Runtime.Serialization;
using NorroVia.ViewModels;

namespace DBModels.Models
{
    [DataContract]
    class DVAT12Model: DorroFenSynopticObjectModel
    {
        public DVAT12Model()
            : base()
        {
        }

        public override Type BasePropertyViewType
        {
            get { return GetBasePropertyViewType(TypeBrand, TypeTypeID); }
        }

        public static Byte TypeBrand = 0;
        public static UInt16 TypeTypeID = 1;
    }
}
