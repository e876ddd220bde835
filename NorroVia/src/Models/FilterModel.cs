using System;
using System.Linq;
using System.Runtime.Serialization;

namespace NorroVia.Models
{
	/// <summary>
	/// a filter, an element of an equalizer. There are many types of filters, see EFilterType
	/// </summary>
	[DataContract]
	public class FilterModel
	{
		#region Helpers

		public static bool IsHighPass(EFilterType ft)
		{
			return ft == EFilterType.ELLYPTIC_HI
				|| ft == EFilterType.HIGH_PASS
				|| ft == EFilterType.RILEY_LINK_HI
				|| ft == EFilterType.BESSEL_HIGH;
		}

		public static bool IsLowPass(EFilterType ft)
		{
			return ft == EFilterType.ELLYPTIC_LOW
				|| ft == EFilterType.LOW_PASS
				|| ft == EFilterType.RILEY_LINK_LOW
				|| ft == EFilterType.BESSEL_LOW;
		}

		#endregion Helpers
		#region Properties
		[DataMember]
		public EFilterType FilterType { get; set;}

		/// <summary>
		/// the type of filter to switch to when we switch on this filter from the UI
		/// </summary>
		[DataMember]
		public EFilterType FilterTypeDefault { get; set;}

		/// <summary>
		/// the filter order. 1 to 4
		/// </summary>
		[DataMember]
		public EFilterOrder FilterOrder { get; set; }

		/// <summary>
		/// tell if this filter is an aux filter : either a subwoofer or a delay filter
		/// </summary>
		public bool IsAuxFilter { get; set; }
		
		/// <summary>
		/// bandwidth between +3 and -3 dB
		/// </summary>
		[DataMember]
		public double Bw {get; set;}
		
		[DataMember]
		public double Step { get; set; }

		/// <summary>
		/// GBW : gain at Butterworth filter
		/// value between -30 & 15
		/// </summary>
		[DataMember]
		public double Gain { get; set; }
		
		/// <summary>
		/// a coefficient to resonnance (to slope ?)
		/// </summary>
		[DataMember]
		public double Q { get; set; }
		
		/// <summary>
		/// frequence of the middle of the band
		/// value between 20 and 20000 Hz
		/// </summary>
		[DataMember]
		public int Freq { get; set; }
		
		/// <summary>
		/// is the filter active (for selection purpose)
		/// </summary>
		[DataMember]
		public bool IsActive { get; set; }
		#endregion
		
		#region Methods 

		/// <summary>
		/// copy all values of a given filter to myself
		/// </summary>
		/// <param name="_src"></param>
		public void CopyFrom(FilterModel _src)
		{
			// FilterTypeDefault, IsAuxFilter and BiQuad are left as they were.
			FilterType		= _src.FilterType;
			Freq 			= _src.Freq;
			Gain 			= _src.Gain;
			Q				= _src.Q;
			Bw				= _src.Bw;
			FilterOrder 	= _src.FilterOrder;
			IsActive 		= _src.IsActive;
			Index			= _src.Index;
		}

		/// <summary>
		/// export my state into a buffer
		/// </summary>
		/// <param name="data">the buffer</param>
		/// <param name="index">an index in the buffer, will make progress by the end</param>
		public void ToBuffer(byte[] data, ref int index )
		{
			//if filter is aux filter, don't bother with this
			if(IsAuxFilter)
				return;

			// With no biquads a single pass-through stage is written: b0 = 1, all other
			// coefficients 0, as five little-endian floats.
			if(BiQuad == null)
			{
				var f1 = 1f;
				var f2 = 0f;
				var f3 = 0f;
				var f4 = 0f;
				var f5 = 0f;
				
				var b = BitConverter.GetBytes(f1);
				
				data[index++] = b[0];
				data[index++] = b[1];
				data[index++] = b[2];
				data[index++] = b[3];
	
				b = BitConverter.GetBytes(f2);
				
				data[index++] = b[0];
				data[index++] = b[1];
				data[index++] = b[2];
				data[index++] = b[3];
	
				b = BitConverter.GetBytes(f3);
				
				data[index++] = b[0];
				data[index++] = b[1];
				data[index++] = b[2];
				data[index++] = b[3];
	
				b = BitConverter.GetBytes(f4);
				
				data[index++] = b[0];
				data[index++] = b[1];
				data[index++] = b[2];
				data[index++] = b[3];
	
				b = BitConverter.GetBytes(f5);
				
				data[index++] = b[0];
				data[index++] = b[1];
				data[index++] = b[2];
				data[index++] = b[3];
			
			}
			else
				foreach(var bq in BiQuad)
			{
				var b = BitConverter.GetBytes(bq.B0);
				
				data[index++] = b[0];
				data[index++] = b[1];
				data[index++] = b[2];
				data[index++] = b[3];
	
				b = BitConverter.GetBytes(bq.B1);
				data[index++] = b[0];
				data[index++] = b[1];
				data[index++] = b[2];
				data[index++] = b[3];
				
				b = BitConverter.GetBytes(bq.B2);
				data[index++] = b[0];
				data[index++] = b[1];
				data[index++] = b[2];
				data[index++] = b[3];
	
				b = BitConverter.GetBytes(bq.A1);
				data[index++] = b[0];
				data[index++] = b[1];
				data[index++] = b[2];
				data[index++] = b[3];
				
				b = BitConverter.GetBytes(bq.A2);
				data[index++] = b[0];
				data[index++] = b[1];
				data[index++] = b[2] ;
				data[index++] = b[3];
			}
		}

		/// <summary>
		/// export filter descriptor to a buffer
		/// </summary>
		/// <param name="data">the buffer to export data into</param>
		/// <param name="index">an index that will progress by the time we ended</param>
		public void ToBufferDescr(byte[] data, ref int index )
		{
			if(IsActive)
			{
				data[index] = (byte)FilterType;
				// Only 3 bits hold the order, so ORDER_8 (7) is the largest that fits.
				data[index] += (byte)(((int)FilterOrder & 0x7) << 4);
				// Gain is offset by 30 and scaled by 10, so -30..15 dB maps to 0..450; e.g. -3.5
				// dB gives 265.
				var tmpi = (short)(Math.Round(Gain + 30,1) * 10);
				data[index] += (byte)((tmpi & 0x1) << 7);
	
				index++;
	
				// The remaining bits of the 9-bit scaled gain; FromBuffer rebuilds it from bits
				// 7-15 of the first word.
				data[index++] = (byte)(tmpi >> 1);
	
				// Frequency is sent offset by 20 as a little-endian 16-bit value, so 20 Hz becomes
				// 0.
				tmpi = (short)(Freq - 20);
	
				data[index++]= (byte)(tmpi & 0xFF);
				data[index++]= (byte)((tmpi & 0xFF00) >> 8);
				// Bandwidth in hundredths above MINBW, so 1.0 becomes 98; this relies on Bw
				// staying within MINBW..MAXBW to fit a byte.
				data[index++] = (byte) Math.Round((Bw - FilterModel.MINBW) * 100);
			}
			else
			{
				// An inactive filter is sent as type 0, order 0 and a scaled gain of 300, which
				// decodes as 0 dB.
				data[index] = 0;
	
				data[index] += 0;
				
				var tmpi = (short)(300);
				
				data[index] += (byte)((tmpi & 0x1) << 7);
	
				index++;
				data[index++] = (byte)(tmpi >> 1);
				tmpi = (short)(Freq - 20);
				data[index++]= (byte)(tmpi & 0xFF);
				data[index++]= (byte)((tmpi & 0xFF00) >> 8);
				// The byte 2 is what the active branch writes for Bw 0.04.
				data[index++] = (byte) Math.Round(2.0);
			}
		}

		/// <summary>
		/// read filter descriptor from a buffer
		/// </summary>
		/// <param name="data">the buffer</param>
		/// <param name="index">buffer index, will progress</param>
		public void FromBuffer( byte[] data, ref int index )
		{
			// This reads the descriptor layout ToBufferDescr writes, 5 bytes in all.
			int tmpi = BitConverter.ToUInt16(data,index);
			index += 2;
			// Only 4 bits are read for the type, so the type values must stay below 16.
			FilterType = (EFilterType)(tmpi & 0xF);
			FilterOrder = (EFilterOrder)((tmpi & 0x70) >> 4);
			tmpi = (tmpi & 0xFF80) >> 7;
			tmpi -= 300;
			Gain = tmpi / 10d;
			tmpi = BitConverter.ToUInt16(data,index);
			index += 2;
			Freq = tmpi + 20;

			// This adds 2 where the writer subtracted MINBW times 100, so 98 reads back as Bw 1.0.
			tmpi = data[index++] + 2;

			Bw = tmpi / 100d;
			// Step is the change in this curve for a 0.01 rise in Bw, at the current Bw.
			Step = 1.4364 * Math.Pow(Bw+0.01, -1.0017) - 1.4364 * Math.Pow(Bw,-1.0017);
		}
		#endregion

		public BiquadModel [] BiQuad { get; set; }

		public int Index {get; set;}

		#region Enums
		/// <summary>
		/// Listed in the same order as EFilterType, so a type value indexes its name.
		/// </summary>
		public static string [] filterName = new string[]{"Disabled","PEQ","Butterworth H","Butterworth L","Shelving High","Shelving Low","allpass","Linkwitz-Riley H","Linkwitz-Riley L","Elliptic High","Elliptic Low","Bessel High","Bessel Low","bandpass","max"};

		/// <summary>
		/// filter order in Butterworth
		/// 2nd	to	8th order	
		/// Ellyptic: order 1 is untested
		/// </summary>
		public enum EFilterOrder : int
		{
			/// <summary>
			/// order 1
			/// </summary>
			ORDER_1 = 0,
			
			/// <summary>
			/// order 2
			/// </summary>
			ORDER_2 ,
			
			/// <summary>
			/// order 3 
			/// </summary>
			ORDER_3 ,
			
			/// <summary>
			/// order 4, etc..
			/// </summary>
			ORDER_4,
			ORDER_5,
			ORDER_6,
			ORDER_7,
			ORDER_8
		}
		
		/// <summary>
		/// type of filter that any FilterModel can sustain
		/// </summary>
		public enum EFilterType
		{
			/// <summary>
			/// you can disable filter although they're in the chain, actually not 
			/// defined as type it's a real bybass (IsActive decides).
			/// </summary>
			DISABLED	= 0x0,
			/// <summary>
			/// PEQ//parametric equalizer
			/// </summary>
			PEQ			 ,
			//Butterworth
			HIGH_PASS	 ,
			LOW_PASS	 ,
			/// <summary>
			/// this shelving one is not the IIR implementation : no QG-Freq-BW is relevant and we can change only the gain of the stage
			/// </summary>
			SHELVING_HIGH,
			/// <summary>
			/// that means this one also : no QGFBF relevance
			/// </summary>
			SHELVING_LOW,
//			Linkwitz-Riley crossovers
//			Give an easy to build 24dB/octave crossover, which is excellent for subwoofers designs. Here, using the variance
//			or "Q" factor allows the use of this function for build resonnant crossovers, a powerful tool for unmatched acoustics drivers, 
//			with abilities of a 12dB bandpass filter.
			ALL_PASS	 ,
			RILEY_LINK_HI,
			RILEY_LINK_LOW,
			/// <summary>
			/// elliptic filter as exposed in literature
			/// </summary>
			ELLYPTIC_HI	 ,
			ELLYPTIC_LOW	,
			//Bessel
			BESSEL_HIGH	 ,
			BESSEL_LOW	 ,
			BAND_PASS,
			MAX_FILTER
		}

		#endregion

		#region setters

		public FilterModel( int _freq = 4000, EFilterType filterTypeDefault = EFilterType.PEQ)
		{
			FilterType		= EFilterType.DISABLED;//it's initialised to 0 --- DISABLED
			FilterOrder		= EFilterOrder.ORDER_1;
			FilterTypeDefault = filterTypeDefault;

			Gain			= 0;
			Freq			= _freq;
			Bw				= 1;
		}
		#endregion 

		#region validators
		public int FreqMin { get { return freqMin; } set { freqMin = value; } } 
		public int FreqMax { get { return freqMax; } set { freqMax = value; } }

		public static int FREQMIN = 20, FREQMAX = 20000;

		protected int freqMin = FREQMIN, freqMax = FREQMAX;
		internal int ValidateFreq(int f)
		{
			if( f < FreqMin ) {
				return FreqMin; 
			}
			else if( f > FreqMax ) {
				return FreqMax;
			}
			return f;

		}

		/// <summary>
		/// Deserialization skips constructors and field initialisers, so the limits are restored
		/// here.
		/// </summary>
		[OnDeserialized]
		void setDefaultValue(StreamingContext c) {
			freqMin = FREQMIN;
			freqMax = FREQMAX;
		}


		internal static double BwValidate(double bw)
		{
			// Rounding happens before clamping, so 0.014 becomes 0.01 and is then raised to 0.02.
			bw = Math.Round(bw,2);
			if(bw < FilterModel.MINBW  ) {
				return FilterModel.MINBW;
			}
			else if( bw > FilterModel.MAXBW )
			{
				return FilterModel.MAXBW;
			}
			return bw;
		}
		
		public const double MINQ = 0.5, MAXQ = 72;
		
		public static double QValidate(double q)
		{
			if( q < FilterModel.MINQ ) {
				q = FilterModel.MINQ;
			}
			else if( q > FilterModel.MAXQ ) {
				q = FilterModel.MAXQ;
			}
			return q;
		}

		public const double MINBW = 0.02, MAXBW = 2.5;

		
		public const double MINGAIN = -30, MAXGAIN = 15;
		
		public static double ValidateGain(double g)
		{
			if(g < FilterModel.MINGAIN) {
				return FilterModel.MINGAIN;
			}
			else if( g > FilterModel.MAXGAIN ) {
				return FilterModel.MAXGAIN;
			}
			// Only in-range values are rounded to 0.1 dB.
			return Math.Round(g,1);
		}

		private EFilterOrder ValidateOrder( EFilterOrder _order )
		{
			// The order is handled one-based here and converted back to the enum on return.
			int ord = (int)_order +1;
			int max = 4;//4 filters to

			switch(FilterType)
			{
				case FilterModel.EFilterType.DISABLED:
					return EFilterOrder.ORDER_1;
				case EFilterType.ELLYPTIC_HI:
				case EFilterType.ELLYPTIC_LOW:
					if(ord > max) { ord = max; } 
					else if(ord < 2) { ord = 2; }
					break;
				case EFilterType.HIGH_PASS:
				case EFilterType.LOW_PASS:
				case EFilterType.BESSEL_HIGH:
				case EFilterType.BESSEL_LOW:
					if( ord > max ) { ord = max;}
					else if( ord < 1 ) { ord = 1; }
					break;
				case EFilterType.RILEY_LINK_HI:
				case EFilterType.RILEY_LINK_LOW:
					if(ord < 2) ord = 2;
					else if(ord > 4) ord = 4;

					// Linkwitz-Riley is allowed only at order 2 or 4, so 3 is raised to 4.
					if(ord == 3)
						ord = 4;
					break;
				case EFilterType.PEQ:
					return EFilterOrder.ORDER_2;
				case EFilterType.SHELVING_HIGH:
				case EFilterType.SHELVING_LOW:
					if(ord < 1) ord = 1;
					else if(ord > 2) ord = 2;
					break;
				default:
					if( ord < 1 ) ord =1;
					else if( ord > max ) ord = max;
					break;
			}
			return (EFilterOrder)(ord - 1);
		}

		public static int NeededBiQuad(EFilterType type, int order )
		{
			if(type == EFilterType.DISABLED)
				return 0;
			if(type == EFilterType.PEQ)
				return 1;
			
			// One biquad per two orders, rounded up: order 3 needs 2.
			return (order+1)/2;
		}

		internal bool Validate( ref string log )
		{
			// ValidateType may rewrite FilterType before ValidateOrder runs, so order is checked
			// against the replacement type.
			var g = ValidateGain(Gain);
			ValidateType(ref log);
			// Each check returns false at the first out-of-range value and leaves the properties
			// unchanged.
			if(Math.Abs(g - Gain) > 0.001)
				return false;

			var bw = BwValidate(Bw);
			if(Math.Abs(bw - Bw) > 0.001)
				return false;

			var f = ValidateFreq(Freq);
			if(f != Freq)
				return false;

			var o = ValidateOrder(FilterOrder);
			if(o != FilterOrder)
				return false;

			return true;
		}

		void ValidateType(ref string log)
		{
			switch(FilterType)
			{
				case EFilterType.ELLYPTIC_HI:
					FilterType = FilterModel.EFilterType.HIGH_PASS;
					log = "Elliptic to Butterworth (Elliptic no longer supported)";
					break;
				case EFilterType.ELLYPTIC_LOW:
					FilterType = FilterModel.EFilterType.LOW_PASS;
					log = "Elliptic to Butterworth (Elliptic no longer supported)";
					break;
				default:
					return;

			}


		}


		#endregion
	}
}
