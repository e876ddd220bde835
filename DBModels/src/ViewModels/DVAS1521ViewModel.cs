using DBModels.Models;

namespace DBModels.ViewModels
{
    /// <summary>
    /// View model of the DVAS1521 subwoofer: the outputs, mutes and presets of the subwoofer base.
    /// </summary>
    class DVAS1521ViewModel : DBSubSynopticObjectViewModel
    {
        /// <summary>
        /// Needed by Activator.CreateInstance when the preset lists of a mixed selection are built.
        /// </summary>
        public DVAS1521ViewModel() : base() { }

        public DVAS1521ViewModel(DVAS1521Model mdl)
            : base(mdl)
        {
            init();
        }
    }
}
