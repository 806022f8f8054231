/*
 * Shows a modal picker filled from the schema of the Access file, so Filename must be set before
 * ShowDialog because the Load handler reads it. The caller then checks DialogResult before reading
 * TableName.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;

namespace userlib
{
	/// <summary>
	/// Lists the tables of the Access file in Filename. Read TableName after OK; the dialog
	/// returns Abort when the file cannot be read.
	/// </summary>
	public class tableSelect : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ListBox lstTables;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private string Filename_;

		public string Filename
		{
			set { Filename_ = value; }
		}

		public string TableName
		{
			// This relies on btnOK_Click returning OK only while an item is selected, since
			// SelectedItem is null otherwise.
			get { return lstTables.SelectedItem.ToString(); }
		}

		public tableSelect()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.lstTables = new System.Windows.Forms.ListBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(240, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Select the table that contains the list of users";
			// 
			// lstTables
			// 
			this.lstTables.Location = new System.Drawing.Point(16, 40);
			this.lstTables.Name = "lstTables";
			this.lstTables.Size = new System.Drawing.Size(248, 173);
			this.lstTables.TabIndex = 1;
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(112, 232);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(192, 232);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// tableSelect
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(274, 263);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.lstTables);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "tableSelect";
			this.ShowInTaskbar = false;
			this.Text = "Update Users -  Select Table";
			this.Load += new System.EventHandler(this.tableSelect_Load);
			this.ResumeLayout(false);
		}
		#endregion

		private void tableSelect_Load(object sender, System.EventArgs e)
		{
			try
			{
				OleDbConnection conn = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + this.Filename_ + "; Persist Security Info=False");
				conn.Open();
				// The four restrictions are catalog, schema, table name and type; setting only
				// type to "TABLE" leaves out views and system tables.
				DataTable sch = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
				conn.Close();
				foreach (DataRow r in sch.Rows)
				{
					this.lstTables.Items.Add(r["TABLE_NAME"].ToString());
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, "Error reading " + this.Filename_ + " for the following reason:\n" + ex.Message, "File Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				// Abort, not Cancel, lets the caller tell an unreadable file apart from the user
				// backing out.
				this.DialogResult = DialogResult.Abort;
				this.Close();
			}
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// -1 means nothing is selected, so the dialog stays open.
			if (this.lstTables.SelectedIndex != -1)
			{
				this.DialogResult = DialogResult.OK;
				this.Close();
			}
			else
			{
				MessageBox.Show(this, "Please select the table that contains your users.", "No Selection", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}
	}
}
