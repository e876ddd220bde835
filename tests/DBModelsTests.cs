/*
 * Builds filter view-models from models, computes their coefficients at a sample rate, and checks
 * the combined response of their biquad sections in decibels. A further test fills a channel
 * view-model's model fields through reflection and then feeds it one status record.
 */
using System;
using System.Numerics;
using System.Reflection;
using System.Runtime.CompilerServices;
using DBModels.Models;
using DBModels.ViewModels;
using NorroVia.Models;
using Xunit;

namespace Tests
{
    /// <summary>The device plug-in's filter rules; its views and device view-models need WPF.</summary>
    public class DBModelsTests
    {
        /// <summary>
        /// The complex responses of all sections at f are multiplied, so cascaded sections combine;
        /// a total magnitude of 2 gives about 6.02 dB.
        /// </summary>
        static double Db(NewFilterViewModel filter, double f, double fs)
        {
            Complex h = Complex.One;
            foreach (BiquadModel bq in filter.BiQuads)
                h *= bq.ComputeFrequencyResponse(fs, new[] { f })[0];
            return 20 * Math.Log10(h.Magnitude);
        }

        static NewFilterViewModel Filter(NewFilterModel.EFilterType type, int freq, double bw, NewFilterModel.EFilterOrder order = NewFilterModel.EFilterOrder.SECOND_ORDER)
        {
            // Only PEQ gets the standard main type; every other type is a crossover.
            var main = type == NewFilterModel.EFilterType.PEQ ? NewFilterModel.EFilterMainType.STANDARD : NewFilterModel.EFilterMainType.XOVER;
            var model = new NewFilterModel(freq, filterType: type, filterOrder: order, gain: 6, bw: bw, isActive: true, filterMainType: main);
            return new NewFilterViewModel(model);
        }

        [Fact]
        public void EqualizerAndCrossoverFiltersHaveTheirShape()
        {
            var peq = Filter(NewFilterModel.EFilterType.PEQ, 1000, 1);
            peq.CalcCoef(96000);
            // At its centre frequency the peak equals the fixed 6 dB gain, to two decimals.
            Assert.Equal(6, Db(peq, 1000, 96000), 2);

            var lowPass = Filter(NewFilterModel.EFilterType.LOW_PASS, 1000, 1, NewFilterModel.EFilterOrder.FOURTH_ORDER);
            lowPass.CalcCoef(96000);
            // A 1 kHz fourth-order low pass is flat at 20 Hz and below -40 dB a decade above its
            // corner.
            Assert.Equal(0, Db(lowPass, 20, 96000), 2);
            Assert.True(Db(lowPass, 10000, 96000) < -40);
        }

        [Fact]
        public void AnUnstableSectionIsRefused()
        {
            // A 2.5-octave PEQ at 20 kHz sampled at 48 kHz gives |A2| > 1.
            var peq = Filter(NewFilterModel.EFilterType.PEQ, 20000, 2.5);
            // xUnit's Throws needs exactly Exception, not a derived type.
            Assert.Throws<Exception>(() => peq.CalcCoef(48000));
        }

        [Fact]
        public void AStatusRecordLeavesTheChosenSourceAlone()
        {
            // The channel's equalizer and compressor need WPF, so the channel is built on its model alone.
            var channel = (AudioChannelViewModel)RuntimeHelpers.GetUninitializedObject(typeof(AudioChannelViewModel));
            var model = new AudioChannelModel();
            typeof(AudioChannelViewModel).GetField("mdl", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(channel, model);
            // The constructor never ran, so the same model is put into both the view-model's field
            // and its base class's field.
            typeof(NorroVia.ViewModels.AudioSignalViewModel).GetField("model", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(channel, model);
            channel.Source = 1;
            int i = 0;
            // The first byte sets 0x08 and 0x04; the test expects Mute and Fault raised, Source
            // kept at 1 and the index moved past the four bytes.
            channel.SetStatus(new byte[] { 0x08 | 0x04, 0, 0, 0 }, ref i);
            Assert.Equal((true, true, (byte)1, 4), (channel.Mute, channel.Fault, channel.Source, i));
        }
    }
}
