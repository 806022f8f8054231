/*
 * Shows the remote computer's printers with a status column and runs printer actions on the
 * selected one. Load verifies the connection, which fills remoteScope by reference, and
 * ReadPrinters fills the list with each printer's ManagementObject in its item's Tag. Pause,
 * Resume and Print Test Page share one click handler. It reads the method name from the clicked
 * button's Tag, invokes it through NetworkConnection.Invoke, then reads the list again.
 */
using System;
using System.Management;
using System.Windows.Forms;

namespace WinRadar
{
	/// <summary>
	/// Lists a remote computer's printers and their status; Pause, Resume and Print Test Page
	/// call the Win32_Printer method named in the button's Tag on the selected printer.
	/// </summary>
	public class RemotePrintForm : System.Windows.Forms.Form
	{
		#region Fields
		string dlgTitle = "WinRadar Printer Error";
		string _machName;
		string _spaceName;
		string _domainName;
		ManagementScope remoteScope = new ManagementScope();

		private System.Windows.Forms.ListView lvPrinters;
		private System.Windows.Forms.ColumnHeader colName;
		private System.Windows.Forms.ColumnHeader colStatus;
		private System.Windows.Forms.Button btnPause;
		private System.Windows.Forms.Button btnResume;
		private System.Windows.Forms.Button btnTestPage;
		private System.Windows.Forms.Button btnClose;
		#endregion

		public RemotePrintForm(string mName, string spaceName, string domainName)
		{
			InitializeComponent();
			this._machName = mName;
			this._spaceName = spaceName;
			this._domainName = domainName;
			this.Text = "Printers - " + mName;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lvPrinters = new System.Windows.Forms.ListView();
			this.colName = new System.Windows.Forms.ColumnHeader();
			this.colStatus = new System.Windows.Forms.ColumnHeader();
			this.btnPause = new System.Windows.Forms.Button();
			this.btnResume = new System.Windows.Forms.Button();
			this.btnTestPage = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// lvPrinters
			this.lvPrinters.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {this.colName, this.colStatus});
			this.lvPrinters.FullRowSelect = true;
			this.lvPrinters.HideSelection = false;
			this.lvPrinters.Location = new System.Drawing.Point(8, 8);
			this.lvPrinters.MultiSelect = false;
			this.lvPrinters.Name = "lvPrinters";
			this.lvPrinters.Size = new System.Drawing.Size(416, 200);
			this.lvPrinters.View = System.Windows.Forms.View.Details;
			// colName
			this.colName.Text = "Printer";
			this.colName.Width = 260;
			// colStatus
			this.colStatus.Text = "Status";
			this.colStatus.Width = 120;
			// btnPause
			this.btnPause.Location = new System.Drawing.Point(8, 216);
			this.btnPause.Name = "btnPause";
			this.btnPause.Tag = "Pause";
			this.btnPause.Text = "Pause";
			this.btnPause.Click += new System.EventHandler(this.btnPrinter_Click);
			// btnResume
			this.btnResume.Location = new System.Drawing.Point(89, 216);
			this.btnResume.Name = "btnResume";
			this.btnResume.Tag = "Resume";
			this.btnResume.Text = "Resume";
			this.btnResume.Click += new System.EventHandler(this.btnPrinter_Click);
			// btnTestPage
			this.btnTestPage.Location = new System.Drawing.Point(170, 216);
			this.btnTestPage.Name = "btnTestPage";
			this.btnTestPage.Size = new System.Drawing.Size(104, 23);
			this.btnTestPage.Tag = "PrintTestPage";
			this.btnTestPage.Text = "Print Test Page";
			this.btnTestPage.Click += new System.EventHandler(this.btnPrinter_Click);
			// btnClose
			this.btnClose.Location = new System.Drawing.Point(349, 216);
			this.btnClose.Name = "btnClose";
			this.btnClose.Text = "Close";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// RemotePrintForm
			this.ClientSize = new System.Drawing.Size(432, 248);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {this.lvPrinters, this.btnPause,
				this.btnResume, this.btnTestPage, this.btnClose});
			this.Name = "RemotePrintForm";
			this.Load += new System.EventHandler(this.RemotePrintForm_Load);
			this.ResumeLayout(false);
		}
		#endregion

		#region Events
		private void RemotePrintForm_Load(object sender, System.EventArgs e)
		{
			NetworkConnection nc = new NetworkConnection();
			if(nc.VerifyConnection(_machName, _spaceName, _domainName, ref this.remoteScope, this) != true){
				this.Close();
				return;
			}
			ReadPrinters();
		}

		/// <summary>
		/// The method name comes from the sender's Tag, so a new action needs only a button whose
		/// Tag holds a Win32_Printer method name and whose Click is wired here.
		/// </summary>
		private void btnPrinter_Click(object sender, System.EventArgs e)
		{
			if(lvPrinters.SelectedItems.Count == 0)
				return;
			NetworkConnection.Invoke((ManagementObject)lvPrinters.SelectedItems[0].Tag, (string)((Button)sender).Tag, null, dlgTitle);
			ReadPrinters();
		}

		private void btnClose_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
		#endregion

		/// <summary>
		/// Fills the list; each item keeps its printer object in Tag.
		/// </summary>
		void ReadPrinters()
		{
			try{
				lvPrinters.Items.Clear();
				foreach(ManagementObject printer in NetworkConnection.Query(remoteScope, "SELECT * FROM Win32_Printer"))
				{
					// Bit 1 of PrinterState marks a paused printer.
					string status = Convert.ToString(printer["Status"]);
					// Convert.ToInt32 turns a null PrinterState into 0, which keeps the Status
					// text; when the tested bit is set, "Paused" replaces it, so a state of 1
					// shows Paused.
					if((Convert.ToInt32(printer["PrinterState"]) & 1) != 0)
						status = "Paused";
					ListViewItem item = new ListViewItem(new string[] {Convert.ToString(printer["Name"]), status});
					item.Tag = printer;
					lvPrinters.Items.Add(item);
				}
			}
			catch(Exception ex){
				MessageBox.Show(ex.Message, dlgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
