/*
 * Loads data from a remote computer when the form opens. VerifyConnection first prepares
 * remoteScope by reference. The operating system caption and service pack then go into a label,
 * and each hotfix row goes into a three-column ListView. A failed verification closes the form
 * before any query runs.
 */
using System;
using System.Management;
using System.Windows.Forms;

namespace WinRadar
{
	/// <summary>
	/// Shows a remote computer's operating system, service pack and installed hotfixes.
	/// </summary>
	public class HotFixForm : System.Windows.Forms.Form
	{
		#region Fields
		string dlgTitle = "WinRadar Hotfix Error";
		string _machName;
		string _spaceName;
		string _domainName;
		ManagementScope remoteScope = new ManagementScope();

		private System.Windows.Forms.Label lblOS;
		private System.Windows.Forms.ListView lvHotFix;
		private System.Windows.Forms.ColumnHeader colID;
		private System.Windows.Forms.ColumnHeader colDesc;
		private System.Windows.Forms.ColumnHeader colDate;
		private System.Windows.Forms.Button btnOK;
		#endregion

		public HotFixForm(string mName, string spaceName, string domainName)
		{
			InitializeComponent();
			this._machName = mName;
			this._spaceName = spaceName;
			this._domainName = domainName;
			this.Text = "Hotfixes - " + mName;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblOS = new System.Windows.Forms.Label();
			this.lvHotFix = new System.Windows.Forms.ListView();
			this.colID = new System.Windows.Forms.ColumnHeader();
			this.colDesc = new System.Windows.Forms.ColumnHeader();
			this.colDate = new System.Windows.Forms.ColumnHeader();
			this.btnOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// lblOS
			this.lblOS.Location = new System.Drawing.Point(8, 8);
			this.lblOS.Name = "lblOS";
			this.lblOS.Size = new System.Drawing.Size(416, 20);
			// lvHotFix
			this.lvHotFix.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {this.colID, this.colDesc, this.colDate});
			this.lvHotFix.FullRowSelect = true;
			this.lvHotFix.Location = new System.Drawing.Point(8, 32);
			this.lvHotFix.Name = "lvHotFix";
			this.lvHotFix.Size = new System.Drawing.Size(416, 224);
			this.lvHotFix.View = System.Windows.Forms.View.Details;
			// colID
			this.colID.Text = "Hotfix";
			this.colID.Width = 100;
			// colDesc
			this.colDesc.Text = "Description";
			this.colDesc.Width = 200;
			// colDate
			this.colDate.Text = "Installed On";
			this.colDate.Width = 100;
			// btnOK
			this.btnOK.Location = new System.Drawing.Point(349, 264);
			this.btnOK.Name = "btnOK";
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// HotFixForm
			this.AcceptButton = this.btnOK;
			this.ClientSize = new System.Drawing.Size(432, 296);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {this.lblOS, this.lvHotFix, this.btnOK});
			this.Name = "HotFixForm";
			this.Load += new System.EventHandler(this.HotFixForm_Load);
			this.ResumeLayout(false);
		}
		#endregion

		#region Events
		private void HotFixForm_Load(object sender, System.EventArgs e)
		{
			NetworkConnection nc = new NetworkConnection();
			if(nc.VerifyConnection(_machName, _spaceName, _domainName, ref this.remoteScope, this) != true){
				this.Close();
				return;
			}

			try{
				// If the query returns several rows, the label keeps the last one; with none it
				// stays empty.
				foreach(ManagementObject os in NetworkConnection.Query(remoteScope, "SELECT Caption, CSDVersion FROM Win32_OperatingSystem"))
					lblOS.Text = os["Caption"] + " " + os["CSDVersion"];

				// Convert.ToString turns a missing property into an empty cell instead of
				// throwing, so each row gets three cells.
				foreach(ManagementObject fix in NetworkConnection.Query(remoteScope, "SELECT HotFixID, Description, InstalledOn FROM Win32_QuickFixEngineering"))
					lvHotFix.Items.Add(new ListViewItem(new string[] {Convert.ToString(fix["HotFixID"]),
						Convert.ToString(fix["Description"]), Convert.ToString(fix["InstalledOn"])}));
			}
			catch(Exception ex){
				// An exception from either query stops loading, and any rows added before it stay
				// in the list.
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
