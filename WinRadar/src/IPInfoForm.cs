/*
 * Builds a text report of a remote computer's IP-enabled adapters once the form loads.
 * VerifyConnection prepares remoteScope by reference, and the adapter configuration query runs
 * against it. Each row becomes a block of indented lines in a read-only multiline text box. Array
 * properties go through Join, so a missing list prints as nothing rather than failing.
 */
using System;
using System.Management;
using System.Windows.Forms;

namespace WinRadar
{
	/// <summary>
	/// Shows each IP-enabled network adapter of a remote computer: description, MAC, addresses,
	/// masks, gateways, DNS servers and DHCP.
	/// </summary>
	public class IPInfoForm : System.Windows.Forms.Form
	{
		#region Fields
		string dlgTitle = "WinRadar IP Information Error";
		string _machName;
		string _spaceName;
		string _domainName;
		ManagementScope remoteScope = new ManagementScope();

		private System.Windows.Forms.TextBox txtInfo;
		private System.Windows.Forms.Button btnOK;
		#endregion

		public IPInfoForm(string mName, string spaceName, string domainName)
		{
			InitializeComponent();
			this._machName = mName;
			this._spaceName = spaceName;
			this._domainName = domainName;
			this.Text = "IP Information - " + mName;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.txtInfo = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// txtInfo
			this.txtInfo.Location = new System.Drawing.Point(8, 8);
			this.txtInfo.Multiline = true;
			this.txtInfo.Name = "txtInfo";
			this.txtInfo.ReadOnly = true;
			this.txtInfo.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtInfo.Size = new System.Drawing.Size(416, 248);
			// btnOK
			this.btnOK.Location = new System.Drawing.Point(349, 264);
			this.btnOK.Name = "btnOK";
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// IPInfoForm
			this.AcceptButton = this.btnOK;
			this.ClientSize = new System.Drawing.Size(432, 296);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {this.txtInfo, this.btnOK});
			this.Name = "IPInfoForm";
			this.Load += new System.EventHandler(this.IPInfoForm_Load);
			this.ResumeLayout(false);
		}
		#endregion

		#region Events
		private void IPInfoForm_Load(object sender, System.EventArgs e)
		{
			NetworkConnection nc = new NetworkConnection();
			if(nc.VerifyConnection(_machName, _spaceName, _domainName, ref this.remoteScope, this) != true){
				this.Close();
				return;
			}

			try{
				string nl = System.Environment.NewLine;
				// The report is built in full and assigned once at the end, so a failure midway
				// leaves the text box empty.
				string info = "";
				foreach(ManagementObject nic in NetworkConnection.Query(remoteScope, "SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = TRUE"))
				{
					info += nic["Description"] + nl
						+ "   MAC Address: " + nic["MACAddress"] + nl
						+ "   IP Address: " + Join(nic["IPAddress"]) + nl
						+ "   Subnet Mask: " + Join(nic["IPSubnet"]) + nl
						+ "   Default Gateway: " + Join(nic["DefaultIPGateway"]) + nl
						+ "   DNS Servers: " + Join(nic["DNSServerSearchOrder"]) + nl
						+ "   DHCP Enabled: " + nic["DHCPEnabled"] + nl + nl;
				}
				txtInfo.Text = info;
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

		/// <summary>
		/// Joins a string array property with commas; a null property gives "".
		/// </summary>
		static string Join(object values)
		{
			if(values == null)
				return "";
			// The cast throws if the property holds anything other than a string array, and that
			// exception reaches the catch in the Load handler.
			return string.Join(", ", (string[])values);
		}
	}
}
