/*
 * A modal dialog in which the user picks the column that lists users in a tab-delimited text, CSV
 * or Access file, and which then reads that column's values. The caller sets Filter and Filename
 * before showing it. Load tests Filter for the substrings txt, csv or mdb, then fills lstCols from
 * the file's first line or from the Access schema. For mdb, tableSelect picks the table and
 * TableName_ keeps it for ReturnUserList. Failure paths set DialogResult to Abort and close. After
 * OK, UserColumn and ReturnUserList read the selected list item.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Resources;



namespace userlib
{
	/// <summary>
	/// Summary description for colSelect.
	/// </summary>
	public class colSelect : System.Windows.Forms.Form
	{
		
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.ListBox lstCols;
		/// <summary>
		/// Matched only by substring, so any filter text that contains "txt", "csv" or "mdb"
		/// selects that format.
		/// </summary>
		private string Filter_;
		public string Filter
		{
			set { Filter_ = value; }
		}
		
		private string Filename_;
		private string TableName_;
		public string Filename
		{
			set { Filename_ = value; }
		}
		public string UserColumn
		{
			// Throws if no item is selected, because SelectedItem is then null; btnOK_Click only
			// returns OK with a selection.
			get { return lstCols.SelectedItem.ToString(); }
		}

		private System.ComponentModel.Container components = null;
		
		public colSelect()
		{
			InitializeComponent();
		}
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(userlib.colSelect));
			this.label1 = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.lstCols = new System.Windows.Forms.ListBox();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(240, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Select the column that contains the list of users";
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
			// lstCols
			// 
			this.lstCols.Location = new System.Drawing.Point(16, 40);
			this.lstCols.Name = "lstCols";
			this.lstCols.Size = new System.Drawing.Size(248, 173);
			this.lstCols.TabIndex = 4;
			// 
			// colSelect
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(274, 263);
			this.Controls.Add(this.lstCols);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "colSelect";
			this.ShowInTaskbar = false;
			this.Text = "Update Users -  Select Column";
			this.Load += new System.EventHandler(this.colSelect_Load);
			this.ResumeLayout(false);
		}
		#endregion

		private void colSelect_Load(object sender, System.EventArgs e)
		{
			// Both properties must be set before the dialog is shown, or it closes at once.
			if ((this.Filter_== null) || (this.Filename_==null))
			{
				MessageBox.Show(this.Parent,"Invalid Arguments or Properties Not Set","API Error",MessageBoxButtons.OK,MessageBoxIcon.Stop);
				this.Close();
				return;
			}
			// test filter
			if (this.Filter_.IndexOf("txt") > -1)
			{
				this.GetColumnsTabFile();
				return;
			}
			if (this.Filter_.IndexOf("csv") > -1)
			{
				this.GetColumnsCSVFile();
				return;
			}
			if (this.Filter_.IndexOf("mdb") > -1)
			{
				this.GetColumnsAccessFile();
				return;
			}
			return;
		}
	
		private void GetColumnsTabFile()
		{
			StreamReader st = this.ReturnOpenFile(this.Filename_);
			if (st == null)
				return;
			// Only the first line is read; it is taken as the header row that names the columns.
			string buffer = st.ReadLine();
			st.Close();
			// An empty file has no first line and is rejected like one with no tab.
			if(buffer != null && buffer.IndexOf("\t") > -1)
			{
				// For example, the header "Name\tEmail" yields the two entries Name and Email.
				string [] cols = buffer.Split(new char [] {'\t'});
				if (cols.Length != 0)
				{
					foreach(string s in cols)
					{
						this.lstCols.Items.Add(s);
					}
				}
				else
				{
					MessageBox.Show(this,"There are no tabbed columns in this file, check your text file and try again.","File Error",MessageBoxButtons.OK,MessageBoxIcon.Stop);
					this.DialogResult = DialogResult.Abort;
					this.Close();
				}
			}
			else
			{
				MessageBox.Show(this,this.Filename_ + " doesn't appear to be a tabbed text file, please choose another file and try again" ,"Format Error",MessageBoxButtons.OK,MessageBoxIcon.Stop);
				this.DialogResult = DialogResult.Abort;
				this.Close();
			}
		}
	
		private void GetColumnsCSVFile()
		{
			try
			{
				StreamReader sr = this.ReturnOpenFile(this.Filename_);
				// If ReturnOpenFile returned null or the file is empty, the resulting exception is
				// caught below, which aborts without a further message.
				string buffer = sr.ReadLine();
				sr.Close();
				string [] cols = buffer.Split(new char [] {','});
				if ( cols.Length != 0)
				{
					foreach(string s in cols)
					{
						// Quotes are stripped from each name, so "\"Name\",\"Email\"" yields Name
						// and Email; commas inside quoted names are not handled.
						this.lstCols.Items.Add(s.Replace("\"",""));
					}
				}
				else
				{
					MessageBox.Show(this,this.Filename_ + " doesn't appear to have any columns, please select a new file and try again."
						,"File Error",MessageBoxButtons.OK,MessageBoxIcon.Stop);
					this.DialogResult = DialogResult.Abort;
					this.Close();
				}
			}
			catch 
			{
				this.DialogResult = DialogResult.Abort;
				this.Close();
			}
				
		}
	

		private void GetColumnsAccessFile()
		{
			// The table chosen here is kept in TableName_, because ReturnUserList later queries it
			// by name.
			tableSelect f = new tableSelect();
			f.Filename = this.Filename_;
			DialogResult r = f.ShowDialog();
			if (r == DialogResult.OK)
			{
				this.TableName_ = f.TableName;
				string cs = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + this.Filename_ + "; Persist Security Info=False";
				OleDbConnection conn = new OleDbConnection(cs);
				conn.Open();
				DataTable sch;
				// The restrictions are catalog, schema, table and column; only the table is set,
				// so every column of that table is returned.
				sch = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[]{null , null, f.TableName,null });
				conn.Close();
				if(sch.Rows.Count != 0 )
				{
					foreach(DataRow row in sch.Rows)
					{
						this.lstCols.Items.Add(row["COLUMN_NAME"].ToString());
					}
				}
				else
				{
					MessageBox.Show(this,f.TableName + " does not contain any columns, select\n another database and try again.","Columns Not Found",MessageBoxButtons.OK,MessageBoxIcon.Error);
					this.DialogResult = DialogResult.Abort;
					this.Close();
					return;
				}

			}
			// If tableSelect returns Cancel, this dialog stays open with an empty list.
			if (r == DialogResult.Abort)
			{
				this.DialogResult = DialogResult.Abort;
				this.Close();
				return;
			}	
		}
	
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			if (this.lstCols.SelectedIndex != -1)
			{
				this.DialogResult = DialogResult.OK;
				this.Close();
				return;
			}
			else
			{
				MessageBox.Show(this,"Please select a column that contains your users, if there are\n no columns listed check you source file and try again.","No Selection",MessageBoxButtons.OK,MessageBoxIcon.Error);
				return;
			}
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}
		/// <summary>
		/// Reads the selected column through Jet: the text driver takes the folder as Data Source
		/// and the file name as the table (txt as tab-delimited); an mdb gives the table chosen
		/// in tableSelect. Any error after its message yields an empty list.
		/// </summary>
		public ArrayList ReturnUserList()
		{
			ArrayList rArray = new ArrayList();
			// Any other filter skips the query and returns an empty list.
			if ((this.Filter_.IndexOf("csv")>-1) || (this.Filter_.IndexOf("txt")>-1) || (this.Filter_.IndexOf("mdb")>-1))
			{
				try
				{
					bool mdb = this.Filter_.IndexOf("mdb")>-1;
					string loc = mdb ? this.Filename_ : Path.GetDirectoryName(this.Filename_);
					// Brackets quote the name and each ] is doubled, so "a]b.csv" becomes
					// "[a]]b.csv]".
					string filename = "[" + (mdb ? this.TableName_ : Path.GetFileName(this.Filename_)).Replace("]","]]") + "]";
					// For text files the folder is the Data Source and the file is the table. CSV
					// uses the text driver's default format, while txt adds FMT=TabDelimited.
					OleDbConnection conn = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + loc + (mdb ? ";" : ";Extended Properties=\"Text;" + (this.Filter_.IndexOf("txt")>-1 ? "FMT=TabDelimited;" : "") + "\";"));
					OleDbCommand cmd = new OleDbCommand("select [" + this.lstCols.SelectedItem.ToString().Replace("]","]]") + "] from " + filename,conn);
					OleDbDataAdapter da = new OleDbDataAdapter(cmd);
					conn.Open();
					DataSet ds = new DataSet();
					da.Fill(ds);
					conn.Close();
					// Fill with no table mapping names its first result table "Table".
					foreach(DataRow r in ds.Tables["Table"].Rows)
					{
						// Values are read by column name; a null field (DBNull) becomes an empty
						// string.
						rArray.Add(r[this.lstCols.SelectedItem.ToString()].ToString());

					}
					return rArray;
					
	
				}
				catch (Exception e)
				{
					// After the message, control falls through and returns rArray.
					MessageBox.Show(e.ToString());
				}
			}
			return rArray;
		}

		/// <summary>
		/// When opening fails, this shows a message, sets the dialog's result to Abort and
		/// returns null.
		/// </summary>
		private System.IO.StreamReader ReturnOpenFile(string fileName)
		{
			System.IO.StreamReader st;
			try
			{
				// The caller owns the returned reader and must close it.
				st = System.IO.File.OpenText(fileName);
				return st;

			}
			catch(System.IO.FileLoadException)
			{
				MessageBox.Show(this,"Error Loading file, make sure this is a plain text file \nand try again.","File Load Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
				st = null;
				this.DialogResult = DialogResult.Abort;
				
				
			}
			catch(System.IO.FileNotFoundException)
			{
				MessageBox.Show(this,"The file was not found, please selecte another file \nand try again","File Not Found",MessageBoxButtons.OK,MessageBoxIcon.Error);
				st = null;
				this.DialogResult = DialogResult.Abort;
			}
			catch(Exception)
			{
				MessageBox.Show(this,"Unknown Error, make sure the file is a plain text file and that\n you have permission to read this file and try again.","Unknown File Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
				st = null;
				this.DialogResult = DialogResult.Abort;
			}
			return st;
			
			
		}	
	}
}
