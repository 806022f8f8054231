/*
 * Runs the main form on an STA thread, as Windows Forms requires.
 */
using System;
using System.Windows.Forms;

namespace TelraLin
{
	public class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new frmMain());
		}
	}
}
