/*
 * Shows the remote computer's processes and lets the user end one. Load verifies the connection,
 * which fills remoteScope by reference, and then ReadProcesses fills the list. Each item stores
 * its process's ManagementObject in Tag. End Process passes the selected item's object to
 * NetworkConnection.Invoke with the method name "Terminate", then rebuilds the list from a new
 * query.
 */
using System;
using System.Management;
using System.Windows.Forms;

namespace WinRadar
{
	/// <summary>
	/// Lists the processes running on a remote computer; End Process terminates the selected one
	/// and reads the list again.
	/// </summary>
	public class ProcTermForm : System.Windows.Forms.Form
	{
		#region Fields
		string dlgTitle = "WinRadar Process Error";
		string _machName;
		string _spaceName;
		string _domainName;
		ManagementScope remoteScope = new ManagementScope();

		private System.Windows.Forms.ListView lvProc;
		private System.Windows.Forms.ColumnHeader colName;
		private System.Windows.Forms.ColumnHeader colID;
		private System.Windows.Forms.ColumnHeader colStart;
		private System.Windows.Forms.Button btnEnd;
		private System.Windows.Forms.Button btnClose;
		#endregion

		public ProcTermForm(string mName, string spaceName, string domainName)
		{
			InitializeComponent();
			this._machName = mName;
			this._spaceName = spaceName;
			this._domainName = domainName;
			this.Text = "Processes - " + mName;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lvProc = new System.Windows.Forms.ListView();
			this.colName = new System.Windows.Forms.ColumnHeader();
			this.colID = new System.Windows.Forms.ColumnHeader();
			this.colStart = new System.Windows.Forms.ColumnHeader();
			this.btnEnd = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// lvProc
			this.lvProc.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {this.colName, this.colID, this.colStart});
			this.lvProc.FullRowSelect = true;
			this.lvProc.HideSelection = false;
			this.lvProc.Location = new System.Drawing.Point(8, 8);
			this.lvProc.MultiSelect = false;
			this.lvProc.Name = "lvProc";
			this.lvProc.Size = new System.Drawing.Size(416, 248);
			this.lvProc.View = System.Windows.Forms.View.Details;
			// colName
			this.colName.Text = "Process";
			this.colName.Width = 160;
			// colID
			this.colID.Text = "PID";
			this.colID.Width = 60;
			// colStart
			this.colStart.Text = "Started";
			this.colStart.Width = 170;
			// btnEnd
			this.btnEnd.Location = new System.Drawing.Point(244, 264);
			this.btnEnd.Name = "btnEnd";
			this.btnEnd.Size = new System.Drawing.Size(96, 23);
			this.btnEnd.Text = "End Process";
			this.btnEnd.Click += new System.EventHandler(this.btnEnd_Click);
			// btnClose
			this.btnClose.Location = new System.Drawing.Point(349, 264);
			this.btnClose.Name = "btnClose";
			this.btnClose.Text = "Close";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// ProcTermForm
			this.ClientSize = new System.Drawing.Size(432, 296);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {this.lvProc, this.btnEnd, this.btnClose});
			this.Name = "ProcTermForm";
			this.Load += new System.EventHandler(this.ProcTermForm_Load);
			this.ResumeLayout(false);
		}
		#endregion

		#region Events
		private void ProcTermForm_Load(object sender, System.EventArgs e)
		{
			NetworkConnection nc = new NetworkConnection();
			if(nc.VerifyConnection(_machName, _spaceName, _domainName, ref this.remoteScope, this) != true){
				this.Close();
				return;
			}
			ReadProcesses();
		}

		private void btnEnd_Click(object sender, System.EventArgs e)
		{
			// Nothing happens without a selection; MultiSelect is off, so index 0 is the only
			// selected item.
			if(lvProc.SelectedItems.Count == 0)
				return;
			NetworkConnection.Invoke((ManagementObject)lvProc.SelectedItems[0].Tag, "Terminate", null, dlgTitle);
			// The list is queried again after the call so it shows the processes still running.
			ReadProcesses();
		}

		private void btnClose_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
		#endregion

		/// <summary>
		/// Fills the list; each item keeps its process object in Tag. A process without a
		/// CreationDate shows no start time.
		/// </summary>
		void ReadProcesses()
		{
			try{
				// Clearing first makes each refresh replace the list rather than add to it; if the
				// query fails before the first row, the list stays empty.
				lvProc.Items.Clear();
				foreach(ManagementObject proc in NetworkConnection.Query(remoteScope, "SELECT * FROM Win32_Process"))
				{
					string started = Convert.ToString(proc["CreationDate"]);
					// A null CreationDate converts to "" and skips parsing; otherwise the
					// timestamp goes through cDateTime and is shown in the short date and time
					// pattern "g".
					if(started != "")
						started = new cDateTime(started).ToString("g");
					ListViewItem item = new ListViewItem(new string[] {Convert.ToString(proc["Name"]),
						Convert.ToString(proc["ProcessId"]), started});
					item.Tag = proc;
					lvProc.Items.Add(item);
				}
			}
			catch(Exception ex){
				MessageBox.Show(ex.Message, dlgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
