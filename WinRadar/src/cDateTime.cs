/*
 * Wraps a timestamp text whose first 14 characters are year, month, day, hours, minutes and
 * seconds. Each field is read by fixed position, and the fields are parsed into a DateTime for
 * formatted output. A null argument takes the current time instead.
 */
using System;
using System.Globalization;




namespace WinRadar
{
	
	public class cDateTime
	{
		private string _dateTime;
		private System.DateTime myDateTime;
		public cDateTime(string dt)
		{
			myDateTime = new System.DateTime();

			if(dt == null)
			{
				myDateTime = System.DateTime.Now;
				// The current time is written with fraction and offset after the 14-digit part;
				// the field getters read only the first 14 characters.
				_dateTime = myDateTime.ToString("yyyyMMddHHmmss.fffffffzzz");
				return;
			}
			else
				_dateTime = dt;

			// Fields are joined as month/day/year hours:minutes:seconds so that the
			// invariant-culture parse reads them in that order; text shorter than 14 characters
			// throws from Substring.
			string sDate = Month + "/" + Day + "/" + Year + " " + Hours + ":" + Minutes + ":" + Seconds;
			myDateTime = System.DateTime.Parse(sDate, CultureInfo.InvariantCulture);
		}

		public	string	Value
		{
			get{ return _dateTime;}
			// Setting Value changes what the field getters and ToString() return, but not the
			// DateTime that ToString(format) uses.
			set{ _dateTime = value;}
		}

		public string	Year
		{
			get{ return _dateTime.Substring(0,4);}
		}

		public string	Month
		{
			get{ return _dateTime.Substring(4,2);}
		}

		public string	Day
		{
			get{ return _dateTime.Substring(6,2);}
		}

		public string	Hours
		{
			get{ return _dateTime.Substring(8,2);}
		}

		public string	Minutes
		{
			get{ return _dateTime.Substring(10,2);}
		}

		public string	Seconds
		{
			get{ return _dateTime.Substring(12,2);}
		}

		public string	InternalString
		{
			get {return _dateTime;}
		} 

		public	string	ToString(string sFormat)
		{
			return myDateTime.ToString(sFormat);
		}

		public override string ToString()
		{
			return _dateTime;
		}

	}
}
