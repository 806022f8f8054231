/*
 * Connects to a remote computer when the dialog loads and reports the logged-on user in one label.
 * The constructor only stores the machine, namespace and domain names. The Load handler passes
 * them to NetworkConnection.VerifyConnection, which receives remoteScope by reference, and the
 * query then runs on that scope. If verification fails, the form closes before any query runs.
 */
using System;
using System.Management;
using System.Windows.Forms;

namespace WinRadar
{
	/// <summary>
	/// Shows who is logged on to a remote computer (Win32_ComputerSystem.UserName).
	/// </summary>
	public class CurrentUserForm : System.Windows.Forms.Form
	{
		#region Fields
		string dlgTitle = "WinRadar Current User Error";
		string _machName;
		string _spaceName;
		string _domainName;
		/// <summary>
		/// Passed by ref to VerifyConnection in the Load handler; the query uses whatever scope
		/// that call leaves here.
		/// </summary>
		ManagementScope remoteScope = new ManagementScope();

		private System.Windows.Forms.Label lblUser;
		private System.Windows.Forms.Button btnOK;
		#endregion

		public CurrentUserForm(string mName, string spaceName, string domainName)
		{
			InitializeComponent();
			this._machName = mName;
			this._spaceName = spaceName;
			this._domainName = domainName;
			this.Text = "Logged On User - " + mName;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblUser = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// lblUser
			this.lblUser.Location = new System.Drawing.Point(8, 8);
			this.lblUser.Name = "lblUser";
			this.lblUser.Size = new System.Drawing.Size(280, 40);
			this.lblUser.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// btnOK
			this.btnOK.Location = new System.Drawing.Point(110, 56);
			this.btnOK.Name = "btnOK";
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// CurrentUserForm
			this.AcceptButton = this.btnOK;
			this.ClientSize = new System.Drawing.Size(296, 88);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {this.lblUser, this.btnOK});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "CurrentUserForm";
			this.Load += new System.EventHandler(this.CurrentUserForm_Load);
			this.ResumeLayout(false);
		}
		#endregion

		#region Events
		private void CurrentUserForm_Load(object sender, System.EventArgs e)
		{
			NetworkConnection nc = new NetworkConnection();
			if(nc.VerifyConnection(_machName, _spaceName, _domainName, ref this.remoteScope, this) != true){
				this.Close();
				return;
			}

			try{
				// This default text stays when the query returns no rows, or only rows whose
				// UserName converts to an empty string, as a null property does.
				lblUser.Text = "No user is logged on to " + _machName + ".";
				foreach(ManagementObject cs in NetworkConnection.Query(remoteScope, "SELECT UserName FROM Win32_ComputerSystem"))
				{
					if(Convert.ToString(cs["UserName"]) != "")
						lblUser.Text = cs["UserName"] + " is logged on to " + _machName + ".";
				}
			}
			catch(Exception ex){
				MessageBox.Show(ex.Message, dlgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
		#endregion
	}
}
