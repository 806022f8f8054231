/*
 * Logs the interactive user off a remote machine through WMI. The first LogOffNow overload
 * connects through NetworkConnection and passes the resulting scope to the second. The second
 * calls Win32Shutdown on the Win32_OperatingSystem instances. Both overloads catch exceptions,
 * show them and return false.
 */
using System;
using System.Management;
using System.Windows.Forms;

namespace WinRadar 
{
	public class LogoffUser
	{

		string dlgTitle = "WinRadar Error";
		/// <summary>
		/// Holds the scope from the last successful connection; the scope overload's parameter of
		/// the same name hides this field inside it.
		/// </summary>
		ManagementScope remoteScope = new ManagementScope();

		public LogoffUser()
		{
		}


		/// <summary>
		/// Connects through NetworkConnection, which may prompt for credentials, and keeps the
		/// scope in remoteScope. Errors are shown and return false.
		/// </summary>
		public bool LogOffNow(string mName, string sName, string dName, Form parentForm){
			
			bool isConnected;

			try{
			NetworkConnection nc = new NetworkConnection();

			isConnected = nc.VerifyConnection(mName, sName, dName, ref this.remoteScope, parentForm);


			if(isConnected == false)
				return false;


			bool success = LogOffNow(remoteScope);

			return success;
			}
			catch(Exception ex){
				MessageBox.Show(ex.Message, dlgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
	
			}
		}

		public bool LogOffNow(ManagementScope remoteScope){
			try {
				
				ObjectQuery queryObject = new ObjectQuery("SELECT * FROM Win32_OperatingSystem");
				ManagementObjectSearcher searcher = new ManagementObjectSearcher(remoteScope, queryObject);
				ManagementObjectCollection opQuery = searcher.Get();
				foreach (ManagementObject managementObject in opQuery)
				{
					// Flags 0 asks Win32Shutdown for a log off; the second argument fills its
					// reserved parameter.
					string[] parameters = new string[] { "0", "0"};
					object o = managementObject.InvokeMethod("Win32Shutdown", parameters);
					// Both branches return, so only the first instance from the query is acted on;
					// a result of "0" means success.
					if(o.ToString() == "0"){
						return true;
					}
					else
					{
						MessageBox.Show(o.ToString(), "WinRadar User Log Off Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						return false;
					}

				}
				// Reached only when the query yields no instances, which is reported as success.
				return true;
			}
			catch(Exception ex){
				MessageBox.Show(ex.Message, dlgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;	
			}	
		}
	}


}
