using NorroVia.ViewModels;

namespace NorroVia.Models
{
    public partial class SynopticObjectModel
    {
        /// <summary>
        /// A plain object shares its custom equalizer with no one: the equalizer given is its own,
        /// wrapped in a view-model, and nothing is copied. Objects that share one override
        /// SynopticObjectViewModel.getCustomEq.
        /// </summary>
        public CustomEqualizerViewModel GetCustomEq(int? id, CustomEqualizerModel eq, out bool isEqCopied)
        {
            isEqCopied = false;
            return new CustomEqualizerViewModel(eq, false);
        }
    }
}
