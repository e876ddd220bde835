/*
 * Holds the background settings of a synoptic view as a data contract: opacity, an optional image
 * path with an on/off flag, and scale and translate values for that image.
 */
using System.Windows;
using System.Runtime.Serialization;

using NorroVia.Models;
using NorroVia.ViewModels;

using NorroVia.Commands;
using NorroVia.Utils;


namespace NorroVia.Models
{
    [DataContract]
    public class SynopticModel
    {
        [DataMember]
        public int BackgroundOpacity { get; set; }

        [DataMember]
        public string BackgroundImagePath { get; set; }

        [DataMember]
        public bool BackgroundImage { get; set; }

        [DataMember]
        public double BackgroundScaleX { get; set; }
        [DataMember]
        public double BackgroundScaleY { get; set; }
        [DataMember]
        public double BackgroundTranslateX { get; set; }
        [DataMember]
        public double BackgroundTranslateY { get; set; }

        /// <summary>
        /// Opacity starts at 100 and both scales at 1, so a new background is drawn untransformed.
        /// </summary>
        public SynopticModel()
        {
            this.BackgroundOpacity = 100;
            this.BackgroundScaleX = 1;
            this.BackgroundScaleY = 1;
        }

    }

}
