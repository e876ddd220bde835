/*
 * Builds a three-way model on the motorized base, with woofer, driver and midrange signal models
 * and low, mid and high frequency temperatures. It turns off the group, function and multi flags,
 * and adds opacity and visibility values for an up label and a down label. Its static IDs are
 * brand 0 and type 6.
 */
using NorroVia.Models;
using System.Windows;
using System.Runtime.Serialization;
using System.Windows.Threading;
using DBModels.Views;
using NorroVia.ViewModels;

namespace DBModels.Models
{
    /// <summary>
    /// Derives from the motorized base, not from DorroFenSynopticObjectModel, so it declares its own
    /// Woofer, Driver, Midrange and temperature properties. None of them is saved.
    /// </summary>
    [DataContract]
    internal class DVADRK20MModel : DBMSynopticObjectModel
    {
        public DVADRK20MModel()
            : base()
        {
            Woofer = new NorroVia.Models.AudioSignalModel();
            Driver = new NorroVia.Models.AudioSignalModel();
            Midrange = new NorroVia.Models.AudioSignalModel();

            // All three flags are false here, whereas AC26NModel keeps MultiEnable true.
            this.GroupEnable = false;
            this.FuncEnable = false;
            this.MultiEnable = false;

        }

        public AudioSignalModel Woofer
        {
            get;
            set;
        }

        public AudioSignalModel Driver
        {
            get;
            set;
        }

        public AudioSignalModel Midrange
        {
            get;
            set;
        }

        public short LFTemperature
        {
            get;
            set;
        }

        public short MFTemperature
        {
            get;
            set;
        }

        public short HFTemperature
        {
            get;
            set;
        }

        /// <summary>
        /// The opacity values and WPF Visibility values for the two labels are not saved.
        /// </summary>
        public double LblUpOpacity { get; set; }
        public Visibility LblUpVisibility { get; set; }
        public double LblDownOpacity { get; set; }
        public Visibility LblDownVisibility { get; set; }
        public static byte TypeBrand = 0;
        public static ushort TypeTypeID = 6;
    }
}
