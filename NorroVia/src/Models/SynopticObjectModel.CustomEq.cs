using NorroVia.ViewModels;

namespace NorroVia.Models
{
    public partial class SynopticObjectModel
    {
        /// <summary>
        /// The custom equalizer shared by the members of the equalizer function id, as
        /// GroupDataSource.GetGroup gives a group's: when no function has this id, eq is copied
        /// into a new function, not registered, and isEqCopied tells so.
        /// </summary>
        public CustomEqualizerViewModel GetCustomEq(int? id, CustomEqualizerModel eq, out bool isEqCopied)
        {
            return AlgorithmDataSource.GetAlgoEq(id, eq, out isEqCopied).CustEq;
        }
    }
}
