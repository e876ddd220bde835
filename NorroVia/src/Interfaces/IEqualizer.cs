using System;
using System.Collections.Generic;
using NorroVia.ViewModels;

namespace NorroVia.Interfaces
{
    /// <summary>
    /// A generic equalizer target (EqualizerViewModel.GenEq): sends the equalizer it is bound to,
    /// e.g. a channel delay or a plug-in's channel equalizer, at its own sampling frequency.
    /// </summary>
    public interface IEqualizer
    {
        double Fs { get; }

        /// <summary>
        /// Set while a control is dragged, so that the intermediate values are not sent.
        /// </summary>
        bool SendEqDisabled { get; set; }

        void SendEq(ref SynopticObjectViewModel.EConfirm safe, List<byte> filterHeader = null);
    }
}
