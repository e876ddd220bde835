/*
 * Maps between spectrum values and pixel positions in a plot area inset by a border. Frequency
 * runs on a log10 scale from left to right, while gain and phase each use a linear scale from
 * bottom to top over the same height. UpdateParameters must run after each size change and before
 * any conversion, because the scales start at zero.
 */
using System;
using NorroVia.Models;
using System.Windows;
using System.Windows.Controls;

namespace NorroVia.Utils
{
    public class SpectrumGraphData
    {
        private double x0;
        private double y0;
        private Thickness border;
        private SpectrumModel spectrum;

        public double ScaleX { get; set; }
        public double ScaleY { get; set; }
        public double ScaleYPhase { get; set; }

        public Thickness Border
        {
            get { return border; }            
        }

        public SpectrumModel Spectrum
        {
            get { return spectrum; }
        }

        public SpectrumGraphData(SpectrumModel _spectrum, Thickness _border)
        {
            spectrum = _spectrum;
            border = _border;
        }

        /// <summary>
        /// For a 600-wide graph with 50-pixel side borders, a FreqMin of 20 and a FreqMax of 20000,
        /// the 500 pixels span three decades. ScaleX is then about 166.7 per decade, and x0 puts a
        /// frequency of 20 exactly at the left border.
        /// </summary>
        public void UpdateParameters(double graphHeight, double graphWidth)
        {
            ScaleY = (graphHeight - border.Bottom - border.Top) / (spectrum.GainMax - spectrum.GainMin);
            ScaleX = (graphWidth - border.Left - border.Right) / (Math.Log10(spectrum.FreqMax) - Math.Log10(spectrum.FreqMin));
            x0 = -Math.Log10(spectrum.FreqMin) * ScaleX;
            // y0 is the bottom edge of the plot area, where GainMin and PhaseMin land.
            y0 = graphHeight - border.Bottom;
            ScaleYPhase = (graphHeight-border.Bottom-border.Top) / (spectrum.PhaseMax - spectrum.PhaseMin);
        }

        public double FreqToScreen(double freq)
        {
            return x0 + border.Left + Math.Log10(freq) * ScaleX;
        }

        /// <summary>
        /// Inverts FreqToScreen; the y argument is not used.
        /// </summary>
        public double ScreenToFreq(double _x, double _y)
        {
            return Math.Pow(10, (_x - x0 - border.Left) / ScaleX);
        }

        public double GainToScreen(double gain)
        {
            return y0 - (ScaleY * (gain - spectrum.GainMin));
        }

        public double PhaseToScreen(double phase)
        {
            return y0 - (ScaleYPhase * (phase - spectrum.PhaseMin));
        }

        /// <summary>
        /// Inverts GainToScreen; the x argument is not used.
        /// </summary>
        public double ScreenToGain(double x, double y)
        {
            return (y0 - y) / ScaleY + spectrum.GainMin;
        }
    }
}
