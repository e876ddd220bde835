/*
 * Describes one equalizer or crossover filter: type, order, shape, frequency, gain and bandwidth,
 * the type and order choices offered for it, and the BiquadModel array that holds its
 * coefficients. The full constructor fills in defaults, records the starting frequency as
 * DefaultFreq and sizes the biquad array from FilterMainType. CopyFrom transfers the editable
 * settings. The enums give the codes for filter orders, shapes, types and crossover presets.
 */
using NorroVia.Models;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Windows;

namespace DBModels.Models
{
    [DataContract]
    public class NewFilterModel 
    {
        /// <summary>
        /// Values run from 0 to 3 in declaration order; ORDERS_NUMBER is 4 and counts the orders
        /// rather than naming one.
        /// </summary>
        public enum EFilterOrder
        {
                FIRST_ORDER = 0,
                SECOND_ORDER,
                FOURTH_ORDER,
                EIGHTH_ORDER,
                ORDERS_NUMBER
        }

        public enum EFilterShape
        {
            BUTTERWORTH_SHAPE = 0,
            LINKWITZ_RILEY_SHAPE,
            BESSEL_SHAPE,
            HARDMAN_SHAPE,
        };

        /// <summary>
        /// DISABLED is 0, and TYPES_NUMBER is 8, the count of the seven other types plus DISABLED.
        /// </summary>
        public enum EFilterType
        {
            DISABLED = 0,
            PEQ,
            SHELVING_HIGH,
            SHELVING_LOW,
            LOW_PASS,
            BAND_PASS,
            HIGH_PASS,
            NOTCH,
            TYPES_NUMBER
        }

        //Codici funzionali per i filtri di crossover
        public enum EXoverFilterType
        {
            /// <summary>
            /// Codes 1 to 3 are low pass and 4 to 6 high pass, each with a Linkwitz-Riley slope of
            /// 12, 24 or 48 dB, which match second, fourth and eighth order.
            /// </summary>
            DISABLED = 0,
            LPF_LR_12dB,
            LPF_LR_24dB,
            LPF_LR_48dB,
            HPF_LR_12dB,
            HPF_LR_24dB,
            HPF_LR_48dB,
            TYPES_NUMBER
        }

        public enum EFilterMainType
        {
            UNDEFINED = 0,
            STANDARD,
            XOVER
        }

        /// <summary>
        /// Value is the short label and ToolTip the longer text; the default list pairs PEQ with
        /// PEQ, SHELVING_HIGH with SHF and SHELVING_LOW with SLF.
        /// </summary>
        public struct SFilterType
        {
            public EFilterType Id { get; set; }
            public String Value { get; set; }
            public String ToolTip { get; set; }
        }

        public struct SFilterOrder
        {
            public EFilterOrder Id { get; set; }
            public String Value { get; set; }
            public String ToolTip { get; set; }
        }


        public BiquadModel[] BiQuads { get; set; }

        //indice di banda
        public UInt16 ChnIndex { get; set; }

        /// <summary>
        /// Sets nothing, so BiQuads stays null until CreateBiQuadStructure is called.
        /// </summary>
        public NewFilterModel()
        {

        }

        /// <summary>
        /// The defaults give an inactive, hidden, not enabled, disabled-type second-order
        /// Butterworth slot whose default type is PEQ, with gain 0, bandwidth 1, standard main type
        /// and one biquad.
        /// </summary>
        public NewFilterModel(Int32 freq, List<SFilterType> availableTypes = null, List<SFilterOrder> availableOrders = null, EFilterType filterType = EFilterType.DISABLED, EFilterType filterDefaultType = EFilterType.PEQ, EFilterOrder filterOrder = EFilterOrder.SECOND_ORDER, EFilterShape filterShape = EFilterShape.BUTTERWORTH_SHAPE, double gain = 0.0f, double bw = 1, bool isActive = false, bool isEnabled = false, EFilterMainType filterMainType = EFilterMainType.STANDARD, UInt16 chnIndex = 0, bool isActivated = true)
        {

            // A null type list is replaced by the three standard types and a null order list by
            // second order alone at 12 dB/oct, so AvailableTypes and AvailableOrders are never
            // null after this constructor.
            if (availableTypes == null)
            {
                availableTypes = new List<SFilterType>();
                availableTypes.Add(new SFilterType() { Id = EFilterType.PEQ, Value = "PEQ", ToolTip = "PEQ" });
                availableTypes.Add(new SFilterType() { Id = EFilterType.SHELVING_HIGH, Value = "SHF", ToolTip = "SHELVING HIGH" });
                availableTypes.Add(new SFilterType() { Id = EFilterType.SHELVING_LOW, Value = "SLF", ToolTip = "SHELVING LOW" });
            }

            if (availableOrders == null)
            {
                availableOrders = new List<SFilterOrder>();
                availableOrders.Add(new SFilterOrder() { Id = EFilterOrder.SECOND_ORDER, Value = "12 dB/oct" });
            }

            Freq = freq;
            // DefaultFreq keeps the starting frequency, and CopyFrom does not change it, so it
            // keeps the construction-time value after Freq is edited.
            DefaultFreq = freq;

            FilterOrder = filterOrder;
            FilterShape = filterShape;
            FilterType = filterType;
            FilterDefaultType = filterDefaultType;
            Gain = gain;
            Bw = bw;

            AvailableTypes = availableTypes;
            AvailableOrders = availableOrders;
            IsActive = isActive;
            // IsVisible copies IsActive only here; later changes to IsActive do not update it.
            IsVisible = IsActive;
            IsEnabled = isEnabled;
            FilterMainType = filterMainType;
            ChnIndex = chnIndex;

            // Runs after FilterMainType is set, because the biquad count depends on it.
            CreateBiQuadStructure();
        }

        /// <summary>
        /// Copies the active state, frequency, bandwidth, gain, type, order and shape. The main
        /// type, biquads, default frequency and type, visibility, enable flag and choice lists stay
        /// as they were.
        /// </summary>
        internal void CopyFrom(NewFilterModel src)
        {
            IsActive = src.IsActive;
            Freq = src.Freq;
            Bw = src.Bw;
            Gain = src.Gain;
            FilterType = src.FilterType;
            FilterOrder = src.FilterOrder;
            FilterShape = src.FilterShape;
        }

        public void CreateBiQuadStructure()
        {
            BiQuads = null;
            // STANDARD gets one biquad, enough for one second-order section, and XOVER gets four,
            // the number the Linkwitz-Riley eighth-order case fills.
            switch (FilterMainType)
            {
                case EFilterMainType.STANDARD:
                    BiQuads = new BiquadModel[1];
                    break;

                case EFilterMainType.XOVER:
                    BiQuads = new BiquadModel[4];
                    break;
            }

            // Every slot gets a new BiquadModel before any coefficients are written into it.
            for (int i = 0; i < BiQuads.Length; i++)
            {
                BiQuads[i] = new BiquadModel();
            }
        }

        [DataMember]
        public EFilterMainType FilterMainType { get; set; }

        [DataMember]
        public EFilterType FilterType { get; set; }

        [DataMember]
        public EFilterType FilterDefaultType { get; set; }

        [DataMember]
        public List<SFilterType> AvailableTypes { get; set; }

        [DataMember]
        public List<SFilterOrder> AvailableOrders { get; set; }

        [DataMember]
        public EFilterOrder FilterOrder { get; set; }

        [DataMember]
        public EFilterShape FilterShape { get; set; }

        [DataMember]
        public double Bw { get;  set; }

        [DataMember]
        public double Gain { get; set; }

        /// <summary>
        /// Freq holds a whole number, so the equalizer's computed frequencies arrive truncated.
        /// </summary>
        [DataMember]
        public Int32 Freq { get; set; }

        [DataMember]
        public Int32 DefaultFreq { get; set; }

        [DataMember]
        public bool IsActive { get; set; }

        [DataMember]
        public bool IsVisible { get; set; }

        ///
        /// Indica se il filtro è abilitato (oltre al fatto che ché esso possa essere modificato o no)
        /// 
        [DataMember]
        public bool IsEnabled { get; set; }
    }
}
