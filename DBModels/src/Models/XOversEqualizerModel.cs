/*
 * Builds a default crossover bank of twelve filters spread on a logarithmic scale from 20 Hz to 20
 * kHz, and copies settings from another bank. The filters form high-pass/low-pass pairs that share
 * a chain index. CopyFrom matches filters by position, so it relies on the filter count and order
 * the constructor sets up.
 */
namespace DBModels.Models {
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using DBModels.Utils;

	[DataContractAttribute]
	public class XOversEqualizerModel {

		#region CONSTANTS

		[DataMemberAttribute]
		public static byte Version {get; set;}
		public static byte CURRENT_EQ_VERSION = 1;
		public const byte XOVER_DESCRIPTOR_BUFFER_SIZE = 10;

		public const int SET_XOVER_FILTER_DATA_CMD = 0x1042;
		public const int SET_XOVER_FILTER_DESCRIPTOR_CMD = 0x1043;
		public const int GET_XOVER_FILTER_DESCRIPTOR_CMD = 0x1044;

		#endregion

		#region FIELDS

		public byte Line {get; set;}
		public byte Id {get; set;}

		[DataMemberAttribute]
		public bool Disabled {get; set;}

		[DataMemberAttribute]
		public List<NewFilterModel> Filters { get; set; }

		public ushort RefChnIndex { get; set; }

		#endregion

		#region METHODS
		public XOversEqualizerModel () {
			Filters = new List<NewFilterModel> ();
			List<NewFilterModel.SFilterType> typeList = new List<NewFilterModel.SFilterType> ();
			List<NewFilterModel.SFilterOrder> orderList = new List<NewFilterModel.SFilterOrder> ();
			NewFilterModel.EFilterMainType mType;
			NewFilterModel.EFilterType stype;
			NewFilterModel.EFilterShape sShape;
			byte xoverFiltsCount = 12;
			double minDec = Math.Log10 (20);
			double maxDec = Math.Log10 (20000);
			// This is the ratio between neighbouring frequencies. The 20 Hz to 20 kHz span covers
			// three decades, so decExpIncr = 10^(3/12) ≈ 1.778, a quarter decade per step.
			double decExpIncr = Math.Pow (10, (maxDec-minDec)/xoverFiltsCount);
			double freq;
			// The first filter starts half a step above 20 Hz, at ≈ 17.78 Hz. The later ones fall
			// at ≈ 31.6, 56.2, 100 … 10000 Hz. Each is truncated to int when passed on, giving 17,
			// 31, 56, 100 and so on.
			freq = 20 * decExpIncr / 2;
			ushort chainIndex = 1;
			for (byte i = 0; i < xoverFiltsCount; i++) {
				// chainIndex rises before each even i. Filters 0 and 1 therefore get 2, filters 2
				// and 3 get 3, and so on up to 7 for filters 10 and 11.
				if (i% 2 == 0) {
					chainIndex++;
				}
				mType = NewFilterModel.EFilterMainType.XOVER;
				if (i % 2 == 0) {
					stype = NewFilterModel.EFilterType.HIGH_PASS;
				}
				else {
					stype = NewFilterModel.EFilterType.LOW_PASS;
				}
				sShape = NewFilterModel.EFilterShape.LINKWITZ_RILEY_SHAPE;

				//typeList
				typeList = new List<NewFilterModel.SFilterType> ();
				// The lists are rebuilt on every pass, so each filter receives its own list
				// instances.
				typeList.Add (new NewFilterModel.SFilterType () {Id = NewFilterModel.EFilterType.HIGH_PASS, Value = "HPF"});
				typeList.Add (new NewFilterModel.SFilterType () {Id = NewFilterModel.EFilterType.LOW_PASS, Value = "LPF"});

				//orderList
				orderList = new List<NewFilterModel.SFilterOrder> ();
				orderList.Add (new NewFilterModel.SFilterOrder () {Id = NewFilterModel.EFilterOrder.SECOND_ORDER, Value = "12 dB/oct"});
				orderList.Add (new NewFilterModel.SFilterOrder () {Id = NewFilterModel.EFilterOrder.FOURTH_ORDER, Value = "24 dB/oct"});
				orderList.Add (new NewFilterModel.SFilterOrder () {Id = NewFilterModel.EFilterOrder.EIGHTH_ORDER, Value = "48 dB/oct"});
				Filters.Add (new NewFilterModel ((int)(freq), typeList, orderList, NewFilterModel.EFilterType.DISABLED, 
					stype, NewFilterModel.EFilterOrder.SECOND_ORDER, sShape, 0, 1.0f, false, false, mType, chainIndex, true));

				freq *= decExpIncr;
			}
		}

		internal void CopyFrom (XOversEqualizerModel src) {
			// Walks src's filters by position, so this bank needs at least as many filters as src.
			// Line and Id are left untouched.
			for (int i = 0; i < src.Filters.Count; i++) {
				this.Filters [i].CopyFrom (src.Filters [i]);
			}
			RefChnIndex= src.RefChnIndex;
			this.Disabled = src.Disabled;
		}
		#endregion
	}
}
