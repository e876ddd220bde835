using DBModels.Models;

namespace DBModels.ViewModels
{
    /// <summary>
    /// View model of the DVAS1518 subwoofer: the outputs, mutes and presets of the subwoofer base.
    /// </summary>
    class DVAS1518ViewModel : DBSubSynopticObjectViewModel
    {
        /// <summary>
        /// Needed by Activator.CreateInstance when the preset lists of a mixed selection are built.
        /// </summary>
        public DVAS1518ViewModel() : base() { }

        public DVAS1518ViewModel(DVAS1518Model mdl)
            : base(mdl)
        {
            init();
        }
    }
}
