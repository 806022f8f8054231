/*
 * Opens WMI connections to remote machines and remembers credentials that worked, so a reused
 * instance connects with them directly. VerifyConnection first uses the stored username and
 * password, or the current user's identity when none are stored. If access is denied and no
 * username is stored, _promptAndConnect asks the user for credentials and tries up to three times.
 * A connected scope goes back through the ref parameter with true. Query and Invoke are static
 * helpers for running WQL and method calls on such a scope.
 */
using System;
using System.Management;
using System.Windows.Forms;

namespace WinRadar
{ 
	public class NetworkConnection  
	{
		string dlgTitle = "WinRadar Connection Error";
		/// <summary>
		/// Empty means nothing is stored: _verifyConnection then connects as the current user, and
		/// _promptAndConnect fills both fields once a prompted login connects.
		/// </summary>
		private string _username = "";
		private string _password = "";

		public string Username{
			get{return this._username;}
			set{this._username = value;}
		}

		public string Password{
			get{return this._password;}
			set {this._password = value;}
		}

		/// <summary>
		/// quiet suppresses every message box and, through _promptAndConnect, also the credential
		/// prompt.
		/// </summary>
		public bool VerifyConnection(string mName, string sName, string dName, ref ManagementScope remoteScope, Form parentForm, bool quiet){
			return _verifyConnection(mName, sName, dName, ref remoteScope, parentForm, quiet);
		}
		public bool VerifyConnection(string mName, string sName, string dName, ref ManagementScope remoteScope, Form parentForm){
			return _verifyConnection(mName, sName, dName, ref remoteScope, parentForm, false);
		}

		/// <summary>
		/// Runs a WQL query on a scope that VerifyConnection connected.
		/// </summary>
		public static ManagementObjectCollection Query(ManagementScope remoteScope, string wql){
			return new ManagementObjectSearcher(remoteScope, new ObjectQuery(wql)).Get();
		}

		/// <summary>
		/// Calls a method of a WMI object with the given arguments; an error or a nonzero
		/// ReturnValue is shown under title and returns false.
		/// </summary>
		public static bool Invoke(ManagementObject mo, string method, object[] args, string title){
			try{
				object o = mo.InvokeMethod(method, args);
				// A null result counts as success; any other result must print as "0".
				if(o == null || o.ToString() == "0")
					return true;
				MessageBox.Show(method + " failed with return code " + o.ToString() + ".", title, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			catch(Exception ex){
				MessageBox.Show(ex.Message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			return false;
		}

		private bool _verifyConnection(string mName, string sName, string dName, ref ManagementScope remoteScope, Form parentForm, bool quiet)
		{
		

			// mName and sName are joined with nothing between them, so sName must start with its
			// own backslash; e.g. "pc1" and @"\root\cimv2" give @"\\pc1\root\cimv2".
			string _nameSpace = @"\\" + mName + sName;
			string msg;

			try{
				
				ManagementScope scope;
				if(_username != ""){
				ConnectionOptions co = new ConnectionOptions(); 
				co.Username = _username;
				co.Password = _password;
				// The ntlmdomain: prefix makes NTLM authenticate the user against domain dName.
				co.Authority = "ntlmdomain:" + dName;
				ManagementPath path = new ManagementPath(_nameSpace);
				scope = new ManagementScope(path, co);
				}
				else{
					scope = new ManagementScope( _nameSpace);
				}
				scope.Connect();
				if(scope.IsConnected)
				{	
					// remoteScope is only replaced on success; on failure the caller's scope is left
					// as it was.
					remoteScope = scope;
					return true;
				}
				else
				{
					msg = "Unable to connect to  " + mName + ".";
					if(!quiet)
						MessageBox.Show(msg, dlgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error,
							MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
					return false;
				}
			}
			catch(ManagementException err)
			{
				if(err.ErrorCode == ManagementStatus.AccessDenied)
				{					
					// With stored credentials, access denied returns false with no message and no
					// prompt, so stored credentials are not replaced on this path.
					if(_username != ""){
						return false;
					}

					// No credentials were stored, so the current user's identity was rejected and
					// the user is asked for others.
					bool retry = _promptAndConnect(mName, dName, ref remoteScope, parentForm, _nameSpace, quiet);
					return retry;
				}
				else
				{
					msg = "Unable to connect to  " + mName + "." 
						+ System.Environment.NewLine + err.Message;
					if(!quiet)
						MessageBox.Show(msg, dlgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error,
							MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
					return false;
				}
			}
			catch(UnauthorizedAccessException)
			{ 

				// Unlike the ManagementException path, this prompts even when credentials are
				// already stored.
				bool retry = _promptAndConnect(mName, dName, ref remoteScope, parentForm, _nameSpace, quiet);
				return retry;
			}	
		
			
			catch(Exception Err)
			{
				msg = "Unable to connect to  " + mName + "." 
					+ System.Environment.NewLine + Err.Message;
				if(!quiet)
					MessageBox.Show(msg, dlgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error,
						MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
				return false;
			}

			
		}

		bool _promptAndConnect(string mName, string dName, ref ManagementScope remoteScope, Form parentForm, string _nameSpace, bool quiet){
			
			
			string msg;

			try{

				// Starting at Cancel means that in quiet mode, where the box below is skipped, the
				// first pass returns false before the form is ever shown.
				DialogResult returnVal = DialogResult.Cancel;

				UserPromptForm uPromptForm = new UserPromptForm();
				int retryCnt = 0;

				do{
					if(!quiet){
						returnVal = MessageBox.Show("Access Denied. Please enter an authorized username and password.",
							dlgTitle , MessageBoxButtons.OKCancel, MessageBoxIcon.Error,
							MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
					}


					if(returnVal == DialogResult.Cancel){
						return false;
					}

					// The same form instance is shown on every retry.
					returnVal = uPromptForm.ShowDialog(parentForm);

					


					if(returnVal == DialogResult.Cancel){
						return false;
					}


					try{
						ConnectionOptions co = new ConnectionOptions(); 
						co.Username = uPromptForm.pUserName;
						co.Password = uPromptForm.pPassword;
						// A domain typed into the form replaces dName for this and later attempts;
						// an empty field keeps the current one.
						if(dName != uPromptForm.pDomainName && uPromptForm.pDomainName != ""){
							dName = uPromptForm.pDomainName;
						}
						co.Authority = "ntlmdomain:" + dName;

						ManagementScope scope = new ManagementScope(_nameSpace, co);
						scope.Connect();	

						if(scope.IsConnected)
						{
							// Credentials are stored only after they connect, so later
							// VerifyConnection calls on this instance use them without prompting.
							_username = uPromptForm.pUserName;
							_password = uPromptForm.pPassword;
							remoteScope = scope;
							return true;
						}
					}
					catch(UnauthorizedAccessException)
					{
						// A rejected login counts as one attempt and loops back to the
						// access-denied box. Other exceptions here fall to the outer catch and end
						// the prompting.
						retryCnt++;
						continue;
					}
					retryCnt++;			
				}while(retryCnt < 3);
				// Reached after three failed attempts: retryCnt goes 1, 2, 3 and the test 3 < 3
				// ends the loop.
				msg = "Access denied. Number of retries exceeded.";
				if(!quiet)
					MessageBox.Show(msg, dlgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error,
						MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
				return false;
			}
			catch(Exception Err)
			{
				msg = "Unable to connect to  " + mName + "." 
					+ System.Environment.NewLine + Err.Message;
				if(!quiet)
					MessageBox.Show(msg, dlgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error,
						MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
				return false;
			}

		}
	}}
