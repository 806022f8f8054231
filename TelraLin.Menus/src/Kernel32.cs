/*
 * Declares a binding to the Windows GetEnvironmentVariable function, which copies a named
 * variable's value into a caller-sized StringBuilder.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace TelraLin.Menus
{
	internal class Kernel32
	{
		[DllImport("Kernel32.dll", EntryPoint="GetEnvironmentVariable", CallingConvention=CallingConvention.StdCall )]
		public static extern int GetEnvironmentVariable( string lpName, StringBuilder lpBuffer, int nSize);
	}
}
