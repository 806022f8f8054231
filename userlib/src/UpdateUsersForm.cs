/*
 * Lets the user pick one source of user names (a CSV file, tab-delimited text or an Access
 * database), then sets typed attribute values on the matching directory accounts. StartUserUpdate
 * drives the whole run. It shows this dialog, then a column-selection dialog that reads the chosen
 * file, then a field-entry dialog, and finally UpdateObjects. Checking one box unchecks the other
 * two, and DisableBoxes enables only that row's text box and Browse button. The chosen path and
 * type live in the shared whatFile struct, which browsing, typing and source changes all
 * overwrite. UpdateObjects searches the directory for each name, sets each field and appends the
 * outcome to a daily log whose folder comes from the registry.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.DirectoryServices;

namespace userlib
{
	/// <summary>
	/// Filter holds either the whole dialog filter string, when it comes from a browse, or the
	/// short code "csv", "txt" or "mdb" that OK fills in.
	/// </summary>
	public struct FILEDIALOGRESULT{
		public string Filter;
		public string FileName;
	}

	/// <summary>
	/// One attribute name and the value to write; UpdateObjects reads the field dialog's list as
	/// these.
	/// </summary>
	public struct Fields{
		public string FieldName;
		public string Value;
	}

	public class UpdateUsersForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.CheckBox ckCSV;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnBrowseCsv;
		private System.Windows.Forms.TextBox txtCSV;
		private System.Windows.Forms.TextBox txtTab;
		private System.Windows.Forms.Button btnBrowseTab;
		private System.Windows.Forms.TextBox txtAccess;
		private System.Windows.Forms.Button btnBrowseAccess;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.CheckBox ckTab;
		private System.Windows.Forms.CheckBox ckAccess;
		/// <summary>
		/// Read by colSelect through the Filter and Filename properties once this dialog has closed
		/// with OK.
		/// </summary>
		private FILEDIALOGRESULT whatFile = new FILEDIALOGRESULT();
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Setting Checked in code raises CheckedChanged too, so this flag is cleared while
		/// DisableBoxes changes the other boxes; otherwise each change would call DisableBoxes
		/// again.
		/// </summary>
		private bool CheckedByMouse = true;

		public UpdateUsersForm()
		{
			InitializeComponent();
		}

		public string Filter
		{
			get
			{
				return whatFile.Filter;
			}
		}

		public string Filename
		{
			get
			{
				return whatFile.FileName;
			}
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

		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(UpdateUsersForm));
			this.ckCSV = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.txtCSV = new System.Windows.Forms.TextBox();
			this.btnBrowseCsv = new System.Windows.Forms.Button();
			this.ckTab = new System.Windows.Forms.CheckBox();
			this.txtTab = new System.Windows.Forms.TextBox();
			this.btnBrowseTab = new System.Windows.Forms.Button();
			this.ckAccess = new System.Windows.Forms.CheckBox();
			this.txtAccess = new System.Windows.Forms.TextBox();
			this.btnBrowseAccess = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// ckCSV
			// 
			this.ckCSV.Location = new System.Drawing.Point(8, 40);
			this.ckCSV.Name = "ckCSV";
			this.ckCSV.TabIndex = 0;
			this.ckCSV.Text = "From CSV File :";
			this.ckCSV.CheckedChanged += new System.EventHandler(this.ckCSV_CheckedChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(72, 16);
			this.label1.TabIndex = 1;
			this.label1.Text = "Select Users";
			// 
			// txtCSV
			// 
			this.txtCSV.Location = new System.Drawing.Point(152, 40);
			this.txtCSV.Name = "txtCSV";
			this.txtCSV.Size = new System.Drawing.Size(264, 20);
			this.txtCSV.TabIndex = 2;
			this.txtCSV.Text = "";
			this.txtCSV.TextChanged += new System.EventHandler(this.txtCSV_TextChanged);
			// 
			// btnBrowseCsv
			// 
			this.btnBrowseCsv.Location = new System.Drawing.Point(424, 40);
			this.btnBrowseCsv.Name = "btnBrowseCsv";
			this.btnBrowseCsv.TabIndex = 3;
			this.btnBrowseCsv.Text = "Browse";
			this.btnBrowseCsv.Click += new System.EventHandler(this.btnBrowseCsv_Click);
			// 
			// ckTab
			// 
			this.ckTab.Location = new System.Drawing.Point(8, 72);
			this.ckTab.Name = "ckTab";
			this.ckTab.Size = new System.Drawing.Size(120, 24);
			this.ckTab.TabIndex = 4;
			this.ckTab.Text = "From Tabbed Text";
			this.ckTab.CheckedChanged += new System.EventHandler(this.ckTab_CheckedChanged);
			// 
			// txtTab
			// 
			this.txtTab.Location = new System.Drawing.Point(152, 72);
			this.txtTab.Name = "txtTab";
			this.txtTab.Size = new System.Drawing.Size(264, 20);
			this.txtTab.TabIndex = 5;
			this.txtTab.Text = "";
			this.txtTab.TextChanged += new System.EventHandler(this.txtTab_TextChanged);
			// 
			// btnBrowseTab
			// 
			this.btnBrowseTab.Location = new System.Drawing.Point(424, 72);
			this.btnBrowseTab.Name = "btnBrowseTab";
			this.btnBrowseTab.TabIndex = 6;
			this.btnBrowseTab.Text = "Browse";
			this.btnBrowseTab.Click += new System.EventHandler(this.btnBrowseTab_Click);
			// 
			// ckAccess
			// 
			this.ckAccess.Location = new System.Drawing.Point(8, 104);
			this.ckAccess.Name = "ckAccess";
			this.ckAccess.Size = new System.Drawing.Size(144, 24);
			this.ckAccess.TabIndex = 7;
			this.ckAccess.Text = "From Access Database";
			this.ckAccess.CheckedChanged += new System.EventHandler(this.ckAccess_CheckedChanged);
			// 
			// txtAccess
			// 
			this.txtAccess.Location = new System.Drawing.Point(152, 104);
			this.txtAccess.Name = "txtAccess";
			this.txtAccess.Size = new System.Drawing.Size(264, 20);
			this.txtAccess.TabIndex = 8;
			this.txtAccess.Text = "";
			this.txtAccess.TextChanged += new System.EventHandler(this.txtAccess_TextChanged);
			// 
			// btnBrowseAccess
			// 
			this.btnBrowseAccess.Location = new System.Drawing.Point(424, 104);
			this.btnBrowseAccess.Name = "btnBrowseAccess";
			this.btnBrowseAccess.TabIndex = 9;
			this.btnBrowseAccess.Text = "Browse";
			this.btnBrowseAccess.Click += new System.EventHandler(this.btnBrowseAccess_Click);
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(344, 160);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 10;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(424, 160);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 11;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// UpdateUsersForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(504, 199);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnBrowseAccess);
			this.Controls.Add(this.txtAccess);
			this.Controls.Add(this.ckAccess);
			this.Controls.Add(this.btnBrowseTab);
			this.Controls.Add(this.txtTab);
			this.Controls.Add(this.ckTab);
			this.Controls.Add(this.btnBrowseCsv);
			this.Controls.Add(this.txtCSV);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.ckCSV);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UpdateUsersForm";
			this.ShowInTaskbar = false;
			this.Text = "Update Users - Select Source";
			this.Load += new System.EventHandler(this.userupdate_Load);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// All rows start disabled and OK stays off until a source box is checked.
		/// </summary>
		private void userupdate_Load(object sender, System.EventArgs e)
		{
			DisableBoxes(null);
			btnOK.Enabled = false;
		}

		private void ckCSV_CheckedChanged(object sender, System.EventArgs e)
		{
			// This event is triggered even by programatic check, so only react to mouse checks
			// - DisableBoxes clears CheckedByMouse while it runs and sets it again at the end
			if (CheckedByMouse)
				DisableBoxes("csv");
		}

		private void ckTab_CheckedChanged(object sender, System.EventArgs e)
		{
			if (CheckedByMouse)
				DisableBoxes("tab");
		}

		private void ckAccess_CheckedChanged(object sender, System.EventArgs e)
		{
			if (CheckedByMouse)
				DisableBoxes("access");
		}

		/// <summary>
		/// A null or unknown Value falls to the default case, which disables every text box and
		/// Browse button but leaves the check boxes as they are.
		/// </summary>
		private void DisableBoxes(string Value)
		{
			CheckedByMouse = false;

			switch (Value)
			{
				case "csv":
					ckTab.Checked = false;
					ckAccess.Checked = false;
					txtCSV.Enabled = true;
					btnBrowseCsv.Enabled = true;
					txtTab.Enabled = false;
					btnBrowseTab.Enabled = false;
					txtAccess.Enabled = false;
					btnBrowseAccess.Enabled = false;
					break;

				case "tab":
					ckCSV.Checked = false;
					ckAccess.Checked = false;
					txtCSV.Enabled = false;
					btnBrowseCsv.Enabled = false;
					txtTab.Enabled = true;
					btnBrowseTab.Enabled = true;
					txtAccess.Enabled = false;
					btnBrowseAccess.Enabled = false;
					break;

				case "access":
					ckCSV.Checked = false;
					ckTab.Checked = false;
					txtCSV.Enabled = false;
					btnBrowseCsv.Enabled = false;
					txtTab.Enabled = false;
					btnBrowseTab.Enabled = false;
					txtAccess.Enabled = true;
					btnBrowseAccess.Enabled = true;
					break;

				default:
					txtCSV.Enabled = false;
					btnBrowseCsv.Enabled = false;
					txtTab.Enabled = false;
					btnBrowseTab.Enabled = false;
					txtAccess.Enabled = false;
					btnBrowseAccess.Enabled = false;
					break;
			}
					
			CheckedByMouse = true;

			// For example, unchecking the only checked box leaves none checked, so OK is turned
			// off again.
			if (ckTab.Checked || ckCSV.Checked || ckAccess.Checked)
				btnOK.Enabled = true;
			else
				btnOK.Enabled = false;

			// Any earlier path and file type are dropped whenever the source changes, so OK cannot
			// go ahead with a file picked for a different source type; the path shown in the
			// checked source's box is the one kept.
			whatFile.FileName = ckCSV.Checked ? txtCSV.Text : ckTab.Checked ? txtTab.Text : ckAccess.Checked ? txtAccess.Text : "";
			whatFile.Filter = null;
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// The path tested is whichever the last browse, keystroke or source change put in
			// whatFile.
			if (!File.Exists(whatFile.FileName)){
				MessageBox.Show(this, "The file you have selected doesn't exist, " +
					"check your spelling and try again.", 
					"File Not Found", 
					MessageBoxButtons.OK, 
					MessageBoxIcon.Error);
				return;
			}

			// Filter is null only when no browse has happened since the last source change,
			// because a browse stores the full dialog filter string instead.
			if (whatFile.Filter == null){
				if (ckCSV.Checked)
					whatFile.Filter = "csv";

				if (ckTab.Checked)
					whatFile.Filter = "txt";

				if (ckAccess.Checked)
					whatFile.Filter = "mdb";
			}
			DialogResult = DialogResult.OK;
			Close();	
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		private void btnBrowseCsv_Click(object sender, System.EventArgs e)
		{
			// Setting the text also raises TextChanged, which stores the same path in
			// whatFile.FileName again.
			whatFile = NewFileDialog(0);
			txtCSV.Text = whatFile.FileName;
		}

		private void btnBrowseTab_Click(object sender, System.EventArgs e)
		{
			whatFile = NewFileDialog(1);
			txtTab.Text = whatFile.FileName;

		}

		private void btnBrowseAccess_Click(object sender, System.EventArgs e)
		{
			whatFile = NewFileDialog(2);
			txtAccess.Text = whatFile.FileName;
		}

		private FILEDIALOGRESULT NewFileDialog(int browseId)
		{
			// Starting from the current state means a cancelled dialog returns the old path and
			// filter, so the caller writes the same path back into its box.
			FILEDIALOGRESULT returnSet = whatFile;

			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Multiselect = false;

			switch (browseId)
			{
				case 0:
					dlg.Filter = "Comma Seperated (*.csv)|*.csv";
					break;
				case 1:
					dlg.Filter = "Tab Delimited (*.txt)|*.txt";
					break;
				case 2:
					dlg.Filter = "Access Database (*.mdb)|*.mdb";
					break;
				default:
					dlg.Filter = "";
					break;
			}

			if (dlg.ShowDialog(this) == DialogResult.OK){
				returnSet.Filter = dlg.Filter;
				returnSet.FileName = dlg.FileName;
			}
				
			return returnSet;
		}

		/// <summary>
		/// Only the path changes while typing; Filter keeps whatever the last browse or source
		/// change left.
		/// </summary>
		private void txtCSV_TextChanged(object sender, System.EventArgs e)
		{
			whatFile.FileName = txtCSV.Text;
		}

		private void txtTab_TextChanged(object sender, System.EventArgs e)
		{
			whatFile.FileName = txtTab.Text;
		}

		private void txtAccess_TextChanged(object sender, System.EventArgs e)
		{
			whatFile.FileName = txtAccess.Text;
		}

		/// <summary>
		/// If the column dialog closes with Retry, the whole sequence starts again from this dialog
		/// through a recursive call.
		/// </summary>
		public void StartUserUpdate(IWin32Window owner)
		{
			ArrayList Users = new ArrayList();
			ArrayList Values = new ArrayList();

			DialogResult dlgResult;
			colSelect ColumnSelectDlg;
			// First get the users via custom method of users list (columnselect.cs)
			if (this.ShowDialog(owner) == DialogResult.OK){
				ColumnSelectDlg = new colSelect();
				ColumnSelectDlg.Filter = Filter;
				ColumnSelectDlg.Filename = Filename;
				if(ColumnSelectDlg.ShowDialog(owner) == DialogResult.OK) {
					Users = ColumnSelectDlg.ReturnUserList();
					// An empty user list shows a message and ends the run without opening the
					// field dialog.
					if(Users.Count > 0) {
						updateFields UpdateUsers = new updateFields();
						dlgResult = UpdateUsers.ShowDialog(this);
						if(dlgResult == DialogResult.OK) {
							Values = UpdateUsers.AllValues;
							if(Values.Count > 0) {
								UpdateObjects(Users, Values);
							}
						}
					} else {
						MessageBox.Show(this, "There are no users in the column you selected,\n " +
							"please select a new file/column for your list of users.",
							"No Users Found",
							MessageBoxButtons.OK,
							MessageBoxIcon.Error);
					}
				}
				if(ColumnSelectDlg.DialogResult == DialogResult.Retry) {
					StartUserUpdate(owner);
				}
			}
		}

		private void UpdateObjects(ArrayList users, ArrayList fields)
		{
			// Null means the registry lookup failed and has already been reported, so nothing is
			// updated.
			string LogDest = GetLogDirectory();
			if (LogDest == null){
				return;
			}

			// A folder not ending in a backslash gets one, e.g. "Logs" becomes "Logs\". An empty
			// string is left as is, because LastIndexOf returns -1, which equals Length - 1.
			if (LogDest.LastIndexOf(@"\") != LogDest.Length - 1)
				LogDest = LogDest + @"\";

			StreamWriter sw;

			try{
				// Month and day are two digits each, so every date gives its own name; the file is
				// opened for append, so runs on the same day share one file.
				sw = new StreamWriter(LogDest + "update." + DateTime.Now.ToString("MMdd") + 
					DateTime.Now.Year.ToString() + ".txt", true);
				// Each run starts with a separator line holding the time of day, so runs that
				// share a day's file can be told apart.
				sw.WriteLine("<-------------------------- "+ DateTime.Now.TimeOfDay.ToString() + "-------------------------->");
			}
			catch (Exception e){
				MessageBox.Show(this, "Failed creating log for the following reason:\n" + e.Message,
					"Error Creating Log",
					MessageBoxButtons.OK, 
					MessageBoxIcon.Error);
				return;
			}
			foreach (string Username in users){
				// An empty path with null user name and password binds the search to the default
				// domain under the current user's credentials.
				DirectoryEntry entry = new DirectoryEntry("", null, null, AuthenticationTypes.Secure);
				DirectorySearcher mySearcher = new DirectorySearcher();
				mySearcher.SearchRoot = entry;
				mySearcher.SearchScope = SearchScope.Subtree;
				string SafeName = EscapeLdapValue(Username);
				// Matches on either name or cn, with the value escaped so characters such as *
				// match literally. Every match is updated, and a name with no match writes nothing
				// to the log.
				mySearcher.Filter = "(|(name=" + SafeName + ")(cn=" + SafeName + "))";
				SearchResultCollection results = mySearcher.FindAll();

				foreach(SearchResult result in results)
				{
					DirectoryEntry user = result.GetDirectoryEntry();
					sw.WriteLine("Found User .... " + user.Properties["cn"].Value.ToString());
					sw.WriteLine("Updating User ... " + user.Properties["cn"].Value.ToString());
					// Each field is committed on its own, so a failed field is logged as "Failed"
					// and the remaining fields and users still go ahead.
					foreach (Fields pair in fields){
						try{
							if(pair.FieldName == "profilePath") {
								sw.Write("Updateing Field .... " + pair.FieldName + " .... ");
								// %USERNAME% is found and replaced without regard to case, using
								// the account's sAMAccountName. "$" is doubled because
								// Regex.Replace treats it as a substitution marker, so "svc$"
								// becomes "svc$$" and is written as "svc$".
								if(pair.Value.ToUpper().IndexOf("%USERNAME%") > -1) {
									user.Properties[pair.FieldName].Value = System.Text.RegularExpressions.Regex.Replace(pair.Value, "%USERNAME%",
										user.Properties["sAMAccountName"].Value.ToString().Replace("$", "$$"),
										System.Text.RegularExpressions.RegexOptions.IgnoreCase);
								} else {
									user.Properties[pair.FieldName].Value = pair.Value;
								}
								user.CommitChanges();
								sw.WriteLine("OK");
							} else {
								sw.Write("Updateing Field .... " + pair.FieldName + " .... ");
								user.Properties[pair.FieldName].Value = pair.Value;
								user.CommitChanges();
								sw.WriteLine("OK");
							}
						}
						catch (Exception e){
							sw.WriteLine("Failed " + e.Message);
						}
					}
						
				}
			}
			sw.Close();
		}

		/// <summary>
		/// Escapes the characters that have meaning in an LDAP search filter as a backslash plus
		/// two hex digits, e.g. "a(b)" becomes "a\28b\29". A null input gives an empty string.
		/// </summary>
		private static string EscapeLdapValue(string value)
		{
			if (value == null)
				return "";

			System.Text.StringBuilder escaped = new System.Text.StringBuilder();
			foreach (char c in value){
				switch (c){
					case '\\': escaped.Append(@"\5c"); break;
					case '*': escaped.Append(@"\2a"); break;
					case '(': escaped.Append(@"\28"); break;
					case ')': escaped.Append(@"\29"); break;
					case '\0': escaped.Append(@"\00"); break;
					default: escaped.Append(c); break;
				}
			}
			return escaped.ToString();
		}

		/// <summary>
		/// Reads the log folder from a value under HKEY_LOCAL_MACHINE. If the key or the value is
		/// missing or unreadable, it shows a message and returns null.
		/// </summary>
		private string GetLogDirectory()
		{
			Microsoft.Win32.RegistryKey HKLM = Microsoft.Win32.Registry.LocalMachine;
			Microsoft.Win32.RegistryKey Software;
			string LogDirectory;

			Software = HKLM.OpenSubKey("SOFTWARE\\TELDARA Software\\WinRadar_v2");
			if (Software != null){
				try{
					// A missing value throws here, so it is reported like an unreadable one.
					LogDirectory = Software.GetValue("LogDirectory").ToString();
				}
				catch(Exception){
					MessageBox.Show(this, "Error reading registry key for log file directory.",
						"Read Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					LogDirectory = null;
				}
			}
			else{
				MessageBox.Show(this, "Error reading registry key for WinRadar v2, either reinstall " +
					"the software or contact technical support",
					"Read Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return null;
			}
			return LogDirectory;
		}
	}
}
