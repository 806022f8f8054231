// Stands in for the Internet Explorer COM interop (SHDocVw) that Help uses: Navigate prints the
// address instead of opening a browser.
using System;

namespace SHDocVw
{
	public interface IWebBrowserApp
	{
		bool Visible { get; set; }
		void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers);
	}

	public interface InternetExplorer : IWebBrowserApp
	{
	}

	public class InternetExplorerClass : InternetExplorer
	{
		private bool Visible_;
		public bool Visible
		{
			get{ return Visible_; }
			set{ Visible_ = value; }
		}

		public void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
		{
			Console.WriteLine("Navigate " + URL);
		}
	}
}
