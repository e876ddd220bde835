using DBModels.Models;

namespace DBModels.ViewModels
{
    /// <summary>
    /// View model of the DVAS30 subwoofer: the outputs, mutes and presets of the subwoofer base.
    /// </summary>
    class DVAS30ViewModel : DBSubSynopticObjectViewModel
    {
        /// <summary>
        /// Needed by Activator.CreateInstance when the preset lists of a mixed selection are built.
        /// </summary>
        public DVAS30ViewModel() : base() { }

        public DVAS30ViewModel(DVAS30Model mdl)
            : base(mdl)
        {
            init();
        }
    }
}
