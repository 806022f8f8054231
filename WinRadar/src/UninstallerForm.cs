/*
 * Lists the Win32_Product objects of a remote computer in three columns and calls Uninstall on the
 * selected one. On Load the form checks a connection to the given namespace and closes itself if
 * that fails. The remoteScope filled by that check then serves every later listing. Each list item
 * carries its ManagementObject in Tag, so Remove invokes the method on that object and then
 * rebuilds the whole list.
 */
using System;
using System.Management;
using System.Windows.Forms;

namespace WinRadar
{
	/// <summary>
	/// Lists the products installed on a remote computer; Remove uninstalls the selected one and
	/// reads the list again.
	/// </summary>
	public class UninstallerForm : System.Windows.Forms.Form
	{
		#region Fields
		string dlgTitle = "WinRadar Uninstall Error";
		string _machName;
		/// <summary>
		/// Namespace handed to VerifyConnection; the Win32_Product query below runs in the scope
		/// built for it.
		/// </summary>
		string _spaceName;
		string _domainName;
		ManagementScope remoteScope = new ManagementScope();

		private System.Windows.Forms.ListView lvProducts;
		private System.Windows.Forms.ColumnHeader colName;
		private System.Windows.Forms.ColumnHeader colVersion;
		private System.Windows.Forms.ColumnHeader colVendor;
		private System.Windows.Forms.Button btnRemove;
		private System.Windows.Forms.Button btnClose;
		#endregion

		public UninstallerForm(string mName, string domainName, string spaceName)
		{
			InitializeComponent();
			this._machName = mName;
			this._spaceName = spaceName;
			this._domainName = domainName;
			this.Text = "Installed Software - " + mName;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lvProducts = new System.Windows.Forms.ListView();
			this.colName = new System.Windows.Forms.ColumnHeader();
			this.colVersion = new System.Windows.Forms.ColumnHeader();
			this.colVendor = new System.Windows.Forms.ColumnHeader();
			this.btnRemove = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// lvProducts
			this.lvProducts.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {this.colName, this.colVersion, this.colVendor});
			this.lvProducts.FullRowSelect = true;
			this.lvProducts.HideSelection = false;
			this.lvProducts.Location = new System.Drawing.Point(8, 8);
			this.lvProducts.MultiSelect = false;
			this.lvProducts.Name = "lvProducts";
			this.lvProducts.Size = new System.Drawing.Size(416, 248);
			this.lvProducts.View = System.Windows.Forms.View.Details;
			// colName
			this.colName.Text = "Name";
			this.colName.Width = 200;
			// colVersion
			this.colVersion.Text = "Version";
			this.colVersion.Width = 80;
			// colVendor
			this.colVendor.Text = "Vendor";
			this.colVendor.Width = 120;
			// btnRemove
			this.btnRemove.Location = new System.Drawing.Point(268, 264);
			this.btnRemove.Name = "btnRemove";
			this.btnRemove.Text = "Remove";
			this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
			// btnClose
			this.btnClose.Location = new System.Drawing.Point(349, 264);
			this.btnClose.Name = "btnClose";
			this.btnClose.Text = "Close";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// UninstallerForm
			this.ClientSize = new System.Drawing.Size(432, 296);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {this.lvProducts, this.btnRemove, this.btnClose});
			this.Name = "UninstallerForm";
			this.Load += new System.EventHandler(this.UninstallerForm_Load);
			this.ResumeLayout(false);
		}
		#endregion

		#region Events
		private void UninstallerForm_Load(object sender, System.EventArgs e)
		{
			NetworkConnection nc = new NetworkConnection();
			// A failed check closes the window rather than leaving it open with an empty list.
			if(nc.VerifyConnection(_machName, _spaceName, _domainName, ref this.remoteScope, this) != true){
				this.Close();
				return;
			}
			ReadProducts();
		}

		private void btnRemove_Click(object sender, System.EventArgs e)
		{
			// With nothing selected there is nothing to remove; MultiSelect is off, so index 0 is
			// the only possible selection.
			if(lvProducts.SelectedItems.Count == 0)
				return;
			// The result of Invoke is not checked: the list is read again either way, and the
			// removed product disappears only if the uninstall took effect.
			NetworkConnection.Invoke((ManagementObject)lvProducts.SelectedItems[0].Tag, "Uninstall", null, dlgTitle);
			ReadProducts();
		}

		private void btnClose_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
		#endregion

		/// <summary>
		/// Fills the list; each item keeps its product object in Tag.
		/// </summary>
		void ReadProducts()
		{
			try{
				// Cleared first so that a read after Remove replaces the rows instead of appending
				// them; if the query throws part way, the list keeps only the rows added before
				// the error.
				lvProducts.Items.Clear();
				foreach(ManagementObject product in NetworkConnection.Query(remoteScope, "SELECT * FROM Win32_Product"))
				{
					// Convert.ToString gives an empty string for a null property value, so a
					// product missing Version or Vendor still gets a row.
					ListViewItem item = new ListViewItem(new string[] {Convert.ToString(product["Name"]),
						Convert.ToString(product["Version"]), Convert.ToString(product["Vendor"])});
					item.Tag = product;
					lvProducts.Items.Add(item);
				}
			}
			catch(Exception ex){
				MessageBox.Show(ex.Message, dlgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
