namespace DSP2
{
	using System;
	
	public class FilterModel
	{
		public FilterModel.EFilterType FilterType
		{
			get
			{
				return this.filterType;
			}
			set
			{
				this.filterType = value;
			}
		}
		
		public double Bw
		{
			get
			{
				return this.bw;
			}
			set
			{
				this.bw = value;
			}
		}
		
		public double Gain
		{
			get
			{
				return this.gain;
			}
			set
			{
				this.gain = value;
			}
		}
		
		public int Freq
		{
			get
			{
				return this.freq;
			}
			set
			{
				this.freq = value;
			}
		}
		
		public bool IsActive
		{
			get
			{
				return this.isActive;
			}
			set
			{
				this.isActive = value;
			}
		}
		
		/// <summary>Creates a new  Filter. </summary>
		public FilterModel(int _freq = 4000)
		{
			FilterType = FilterModel.EFilterType.DISABLED;
			Gain = 0.0;
			Freq = _freq;
			Bw = 1.0;
			// With b0 = 1 and the rest zero, the filter passes its input through unchanged.
			// IsActive stays false.
			SetCoeff(0.0f, 0.0f, 1.0f, 0.0f, 0.0f);
		}
		
		/// <summary>Copies a filter model. </summary>
		/// <param name="_src">
		/// The source.
		/// </param>
		public void CopyFrom(FilterModel _src)
		{
			// Only the settings are copied, and the coefficients stay as they were. A null source
			// throws.
			FilterType = _src.FilterType;
			Freq = _src.Freq;
			Gain = _src.Gain;
			Bw = _src.Bw;
			IsActive = _src.IsActive;
		}
		
		/// <summary>Copies the coefficients. </summary>
		/// <param name="_a1"> Filter-coefficient a1. </param>
		/// <param name="_a2"> Filter-coefficient a2. </param>
		/// <param name="_b0"> Filter-coefficient b0. </param>
		/// <param name="_b1"> Filter-coefficient b1. </param>
		/// <param name="_b2"> Filter-coefficient b2. </param>
		public void SetCoeff(float _a1, float _a2, float _b0, float _b1, float _b2)
		{
			this.a1 = _a1;
			this.a2 = _a2;
			this.b0 = _b0;
			this.b1 = _b1;
			this.b2 = _b2;
		}
		
		/// <summary>Converts the filter coefficients to a byte-array.
		/// </summary>
		/// <param name="data">
		/// Filter-coefficients converted to a byte-array.
		/// </param>
		/// <param name="index">
		/// Index of the actual filter-coefficient.
		/// </param>
		public void ToBuffer(byte[] data, ref int index)
		{
			// Writes 20 bytes: each coefficient as a 4-byte float in host byte order, in the order
			// b0, b1, b2, a1, a2. This differs from the SetCoeff parameter order. At least 20
			// bytes must be free from index, and index ends 20 further on (0 becomes 20).
			byte[] myBytes = System.BitConverter.GetBytes(this.b0);
			data[index++] = myBytes[0];
			data[index++] = myBytes[1];
			data[index++] = myBytes[2];
			data[index++] = myBytes[3];
			myBytes = System.BitConverter.GetBytes(this.b1);
			data[index++] = myBytes[0];
			data[index++] = myBytes[1];
			data[index++] = myBytes[2];
			data[index++] = myBytes[3];
			myBytes = System.BitConverter.GetBytes(this.b2);
			data[index++] = myBytes[0];
			data[index++] = myBytes[1];
			data[index++] = myBytes[2];
			data[index++] = myBytes[3];
			myBytes = System.BitConverter.GetBytes(this.a1);
			data[index++] = myBytes[0];
			data[index++] = myBytes[1];
			data[index++] = myBytes[2];
			data[index++] = myBytes[3];
			myBytes = System.BitConverter.GetBytes(this.a2);
			data[index++] = myBytes[0];
			data[index++] = myBytes[1];
			data[index++] = myBytes[2];
			data[index++] = myBytes[3];
		}
		
		private FilterModel.EFilterType filterType;
		private double bw;
		private double gain;
		private int freq;
		private bool isActive;
		
		public float a1;
		public float a2;
		public float b0;
		public float b1;
		public float b2;
		
		public enum EFilterType
		{
			DISABLED = 0,
			SHELVING_HIGH,
			SHELVING_LOW,
			LOW_PASS,
			BAND_PASS,
			HIGH_PASS,
			PEQ,
			NOTCH,
			/// <summary>
			/// Equals 8, one past the last filter type.
			/// </summary>
			MAX_FILTER
		}
		
		public enum FilterMethod
		{
			BUTTER = 0,
			BESSEL,
			ELLIPTIC
		}
	}
}
