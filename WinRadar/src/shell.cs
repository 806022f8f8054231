/*
 * The Shell constructor starts _procName with args; any failure to start is written to the console
 * instead of being thrown.
 */
namespace WinRadar
{
	using System;
	using System.Diagnostics;


	public class Shell
	{
		public Shell(string _procName, string args)
		{
			Process p = new System.Diagnostics.Process();
					
			try {
				p.StartInfo.FileName = _procName;
				p.StartInfo.Arguments = args;
				p.Start();
			}
			catch(Exception ex){
				Console.WriteLine(ex.Message);	
			}
		}

	}

}
