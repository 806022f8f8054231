/*
 * Edits a list of attribute names, loads it from options.xml when the dialog opens, and writes it
 * back on OK. Load collects every property element anywhere in the file. A missing or unreadable
 * file therefore just starts the list empty. OK rewrites the whole file from the list, fills
 * Columns in the same loop, and sets DialogResult only after the write succeeds. A write error
 * keeps the dialog open.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Reflection;

namespace explib
{
	/// <summary>
	/// Options dialog of Export: the attribute names to export. OK writes them to options.xml
	/// beside explib.dll, in the layout Export reads, and gives them in Columns.
	/// </summary>
	public class editColumns : System.Windows.Forms.Form
	{
		#region Private Variables
		/// <summary>
		/// Filled only by btnOK_Click; it stays empty if the dialog is cancelled.
		/// </summary>
		private ArrayList columns_ = new ArrayList();
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtProperty;
		private System.Windows.Forms.Button btnAdd;
		private System.Windows.Forms.Button btnRemove;
		private System.Windows.Forms.ListBox lstColumns;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		#endregion

		#region Public Variables
		public ArrayList Columns
		{
			get { return columns_; }
		}
		#endregion

		public editColumns()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.txtProperty = new System.Windows.Forms.TextBox();
			this.btnAdd = new System.Windows.Forms.Button();
			this.btnRemove = new System.Windows.Forms.Button();
			this.lstColumns = new System.Windows.Forms.ListBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(256, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Attributes to export (ldap display names)";
			// 
			// txtProperty
			// 
			this.txtProperty.Location = new System.Drawing.Point(8, 32);
			this.txtProperty.Name = "txtProperty";
			this.txtProperty.Size = new System.Drawing.Size(176, 20);
			this.txtProperty.TabIndex = 1;
			// 
			// btnAdd
			// 
			this.btnAdd.Location = new System.Drawing.Point(192, 31);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.TabIndex = 2;
			this.btnAdd.Text = "Add";
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// btnRemove
			// 
			this.btnRemove.Location = new System.Drawing.Point(192, 64);
			this.btnRemove.Name = "btnRemove";
			this.btnRemove.TabIndex = 4;
			this.btnRemove.Text = "Remove";
			this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
			// 
			// lstColumns
			// 
			this.lstColumns.Location = new System.Drawing.Point(8, 64);
			this.lstColumns.Name = "lstColumns";
			this.lstColumns.Size = new System.Drawing.Size(176, 160);
			this.lstColumns.TabIndex = 3;
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(112, 236);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 5;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(192, 236);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 6;
			this.btnCancel.Text = "Cancel";
			// 
			// editColumns
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(274, 267);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.lstColumns);
			this.Controls.Add(this.btnRemove);
			this.Controls.Add(this.btnAdd);
			this.Controls.Add(this.txtProperty);
			this.Controls.Add(this.label1);
			this.Name = "editColumns";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Export Options";
			this.Load += new System.EventHandler(this.editColumns_Load);
			this.ResumeLayout(false);
		}
		#endregion

		#region Event Methods
		/// <summary>
		/// options.xml sits beside explib.dll; CodeBase is a file URI on Windows and under Mono.
		/// </summary>
		private string OptionsPath()
		{
			string xmlPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase) + "\\options.xml";
			// The first Replace strips the file:\ prefix that GetDirectoryName leaves on a Windows
			// CodeBase; the second strips a prefix without the backslash.
			return xmlPath.Replace("file:\\", "").Replace("file:", "");
		}

		private void editColumns_Load(object sender, System.EventArgs e)
		{
			// A missing file is not an error: the list starts empty and OK will create the file.
			if (!File.Exists(OptionsPath()))
				return;
			try
			{
				// Both layouts Export reads keep each name in a "property" element.
				XmlDocument doc = new XmlDocument();
				doc.Load(OptionsPath());
				foreach (XmlNode node in doc.SelectNodes("//property"))
					lstColumns.Items.Add(node.InnerText);
			}
			catch (Exception ex)
			{
				// After this error the list holds whatever was read before the failure, and OK
				// overwrites the file with it.
				MessageBox.Show(this, "Failed to read the configuration file, a new one will be created.\n" + ex.Message, "Config Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			// A name listed twice would make Export throw, so it is added once only.
			string name = txtProperty.Text.Trim();
			// Contains compares exact strings, so two names that differ only in case are both
			// kept.
			if (name.Length > 0 && !lstColumns.Items.Contains(name))
				lstColumns.Items.Add(name);
			// The box is cleared even when the name was rejected as empty or already listed.
			txtProperty.Text = "";
		}

		private void btnRemove_Click(object sender, System.EventArgs e)
		{
			// SelectedIndex is -1 when nothing is selected, so Remove then does nothing.
			if (lstColumns.SelectedIndex >= 0)
				lstColumns.Items.RemoveAt(lstColumns.SelectedIndex);
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// Cleared before writing so Columns never keeps names from an earlier OK; if writing
			// fails part way, it holds only the names written before the error.
			columns_.Clear();
			try
			{
				// This writer replaces any existing file, so names that were in the file but not
				// in the list are gone after OK.
				XmlTextWriter writer = new XmlTextWriter(OptionsPath(), System.Text.Encoding.UTF8);
				writer.Formatting = Formatting.Indented;
				writer.WriteStartDocument(true);
				writer.WriteStartElement("options");
				writer.WriteStartElement("columns");
				foreach (string name in lstColumns.Items)
				{
					writer.WriteElementString("property", name);
					columns_.Add(name);
				}
				// WriteEndDocument also closes the columns and options elements that are still
				// open.
				writer.WriteEndDocument();
				writer.Close();
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, "Unable to write the configuration file.\n" + ex.Message, "Config Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			// btnOK has no DialogResult of its own, so this line is what closes the modal dialog,
			// and it is reached only after a successful write.
			this.DialogResult = DialogResult.OK;
		}
		#endregion
	}
}
