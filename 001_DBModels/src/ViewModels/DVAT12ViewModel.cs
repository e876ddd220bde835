using DBModels.Models;

namespace DBModels.ViewModels
{
    /// <summary>
    /// View model of the DVAT12 box: woofer, midrange and driver sections and presets of the box
    /// base.
    /// </summary>
    class DVAT12ViewModel : DorroFenSynopticObjectViewModel
    {
        public DVAT12ViewModel(DVAT12Model mdl)
            : base(mdl)
        {
        }
    }
}
