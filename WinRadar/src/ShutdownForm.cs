/*
 * Turns the chosen radio button and the Force box into one Win32Shutdown flag value, then calls
 * that method on each Win32_OperatingSystem object of the named computer. On OK, NetworkConnection
 * first checks the connection to \root\cimv2. It fills remoteScope through a ref argument, and the
 * query then runs over that scope. The form closes only when every invoke reports success. An
 * exception is shown in a message box, and the dialog stays open for another try.
 */
using System;
using System.Management;
using System.Windows.Forms;

namespace WinRadar
{
	/// <summary>
	/// Logs off, shuts down, restarts or powers off a remote computer through
	/// Win32_OperatingSystem.Win32Shutdown; Force adds 4 to the flags.
	/// </summary>
	public class ShutdownForm : System.Windows.Forms.Form
	{
		#region Fields
		string dlgTitle = "WinRadar Shutdown Error";
		string _machName;
		string _domainName;
		/// <summary>
		/// Replaced through the ref argument in btnOK_Click, so the query runs on whatever scope
		/// VerifyConnection leaves here.
		/// </summary>
		ManagementScope remoteScope = new ManagementScope();

		private System.Windows.Forms.RadioButton rbLogOff;
		private System.Windows.Forms.RadioButton rbShutdown;
		private System.Windows.Forms.RadioButton rbRestart;
		private System.Windows.Forms.RadioButton rbPowerOff;
		private System.Windows.Forms.CheckBox chkForce;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		#endregion

		public ShutdownForm(string mName, string domainName)
		{
			InitializeComponent();
			this._machName = mName;
			this._domainName = domainName;
			this.Text = "Shut Down - " + mName;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.rbLogOff = new System.Windows.Forms.RadioButton();
			this.rbShutdown = new System.Windows.Forms.RadioButton();
			this.rbRestart = new System.Windows.Forms.RadioButton();
			this.rbPowerOff = new System.Windows.Forms.RadioButton();
			this.chkForce = new System.Windows.Forms.CheckBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// rbLogOff
			this.rbLogOff.Checked = true;
			this.rbLogOff.Location = new System.Drawing.Point(16, 8);
			this.rbLogOff.Name = "rbLogOff";
			this.rbLogOff.Text = "Log off";
			// rbShutdown
			this.rbShutdown.Location = new System.Drawing.Point(16, 32);
			this.rbShutdown.Name = "rbShutdown";
			this.rbShutdown.Text = "Shut down";
			// rbRestart
			this.rbRestart.Location = new System.Drawing.Point(16, 56);
			this.rbRestart.Name = "rbRestart";
			this.rbRestart.Text = "Restart";
			// rbPowerOff
			this.rbPowerOff.Location = new System.Drawing.Point(16, 80);
			this.rbPowerOff.Name = "rbPowerOff";
			this.rbPowerOff.Text = "Power off";
			// chkForce
			this.chkForce.Location = new System.Drawing.Point(16, 112);
			this.chkForce.Name = "chkForce";
			this.chkForce.Size = new System.Drawing.Size(200, 24);
			this.chkForce.Text = "Force (close programs)";
			// btnOK
			this.btnOK.Location = new System.Drawing.Point(56, 144);
			this.btnOK.Name = "btnOK";
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// btnCancel
			this.btnCancel.Location = new System.Drawing.Point(137, 144);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// ShutdownForm
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(224, 176);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {this.rbLogOff, this.rbShutdown,
				this.rbRestart, this.rbPowerOff, this.chkForce, this.btnOK, this.btnCancel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "ShutdownForm";
			this.ResumeLayout(false);
		}
		#endregion

		#region Events
		/// <summary>
		/// Flags: 0 log off, 1 shut down, 2 restart, 8 power off. The form closes on success.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// Power off is the fallback when none of the first three buttons is checked; for
			// example, Restart with Force gives 2 + 4 = 6.
			int flags = 8;
			if(rbLogOff.Checked)
				flags = 0;
			else if(rbShutdown.Checked)
				flags = 1;
			else if(rbRestart.Checked)
				flags = 2;
			if(chkForce.Checked)
				flags += 4;

			NetworkConnection nc = new NetworkConnection();
			// A false result returns with the dialog still open, so the user can change the choice
			// and press OK again.
			if(nc.VerifyConnection(_machName, "\\root\\cimv2", _domainName, ref this.remoteScope, this) != true)
				return;

			try{
				foreach(ManagementObject os in NetworkConnection.Query(remoteScope, "SELECT * FROM Win32_OperatingSystem"))
				{
					// The second value fills the Reserved parameter of Win32Shutdown; a failed
					// call returns before Close, leaving the dialog open.
					if(NetworkConnection.Invoke(os, "Win32Shutdown", new string[] {flags.ToString(), "0"}, dlgTitle) != true)
						return;
				}
				this.Close();
			}
			catch(Exception ex){
				MessageBox.Show(ex.Message, dlgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
		#endregion
	}
}
