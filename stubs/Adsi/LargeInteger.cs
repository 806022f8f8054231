// Stand-in for ActiveDs (the ADSI type library): the Large Integer value of attributes such as accountExpires.
namespace ActiveDs
{
	public interface IADsLargeInteger
	{
		int HighPart { get; set; }
		int LowPart { get; set; }
	}

	internal class LargeInteger : IADsLargeInteger
	{
		#region Fields
		private int high;
		private int low;
		#endregion

		public LargeInteger(long value)
		{
			high = (int)(value >> 32);
			low = unchecked((int)value);
		}

		#region Properties
		public int HighPart
		{
			get { return high; }
			set { high = value; }
		}

		public int LowPart
		{
			get { return low; }
			set { low = value; }
		}
		#endregion
	}
}
