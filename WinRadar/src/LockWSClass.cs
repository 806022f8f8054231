/*
 * Locks the desktop of a remote machine by opening its WMI namespace through NetworkConnection,
 * then calling Win32_Process.Create there with a command line that calls LockWorkStation. The
 * machine, namespace and domain are fixed at construction. Each LockDesktop call connects again.
 * Nothing is returned: a failed connection ends the call without a message of its own, while
 * exceptions and a nonzero Create return code are shown in an error box.
 */
using System;
using System.Management;
using System.Windows.Forms;


namespace WinRadar
{
	
	
	public class LockWSClass
	{

		string dlgTitle = "WinRadar Lock Desktop Error";
		
		public LockWSClass(string mName, string spaceName, string domainName)
		{
			this._machName = mName;
			this._spaceName = spaceName;
			this._domainName = domainName;
		}

		/// <summary>
		/// Starts unconnected; VerifyConnection swaps in a connected scope through ref only on
		/// success, and Win32_Process is then bound to that scope.
		/// </summary>
		ManagementScope remoteScope = new ManagementScope();

		string _machName;
		string _spaceName;
		string _domainName;

		

		public void LockDesktop()
		{

			try{
			
			NetworkConnection nc = new NetworkConnection();

			// A null parent form means any credential dialog opens without an owner window.
			bool isConnected = nc.VerifyConnection(_machName, _spaceName, this._domainName, ref this.remoteScope, null);

			if(isConnected != true)
				return;

				string commandName="Win32_Process";
			
				ManagementClass processClass;
				ManagementPath processPath =new  ManagementPath(commandName);

			processClass = new ManagementClass(this.remoteScope , processPath ,null);

			ManagementBaseObject inputProcessMethod = processClass.GetMethodParameters("Create");

			inputProcessMethod.SetPropertyValue("CommandLine", "rundll32 user32.dll,LockWorkStation" ); 
			inputProcessMethod.SetPropertyValue("CurrentDirectory", "c:"); 

			// The result of Create is written to the console; a nonzero ReturnValue is also shown
			// to the user, since the desktop was not locked.
			ManagementBaseObject outMethod = processClass.InvokeMethod("Create", inputProcessMethod, null); 
			Console.WriteLine("Out parameters:"); 
			Console.WriteLine("ProcessId: {0}",outMethod.GetPropertyValue("ProcessId"));
			Console.WriteLine("ReturnValue: {0}", outMethod.GetPropertyValue("ReturnValue" ));
			if(outMethod.GetPropertyValue("ReturnValue").ToString() != "0")
				MessageBox.Show("Create failed with return code " + outMethod.GetPropertyValue("ReturnValue").ToString() + ".", dlgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);

			}
			catch(Exception ex){
				// DefaultDesktopOnly puts the box on the interactive desktop.
				MessageBox.Show(ex.Message, dlgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error,
					MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
			}
		}
	}
}
