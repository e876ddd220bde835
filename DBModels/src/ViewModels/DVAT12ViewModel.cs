using DBModels.Models;

namespace DBModels.ViewModels
{
    /// <summary>
    /// View model of the DVAT12 box: woofer, midrange and driver sections and presets of the box
    /// base, read from the status frames of its family as the DVAT8's.
    /// </summary>
    class DVAT12ViewModel : DVAT8ViewModel
    {
        public DVAT12ViewModel(DVAT12Model mdl)
            : base(mdl)
        {
        }
    }
}
