/*
 * A user control whose docked panel holds profile path, logon script, local path, home drive and
 * home path inputs, each tagged with a key string. The local and home path boxes share the Tag
 * homeDirectory, and their TextChanged handlers disable one box while the other has text. Load
 * fills the drive list.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Resources;
using System.DirectoryServices;

namespace userlib
{
	/// <summary>
	/// Summary description for profilePanel.
	/// </summary>
	public class profilePanel : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Panel panel1;

		private System.ComponentModel.Container components = null;

		public Panel OnlyPanel 
		{
			get { return panel1; }
		}
		private System.Windows.Forms.Label lblPath;
		private System.Windows.Forms.TextBox txtPath;
		private System.Windows.Forms.TextBox txtScript;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label lblLocalHome;
		private System.Windows.Forms.TextBox txtLocalPath;
		private System.Windows.Forms.TextBox txtHomePath;
		private System.Windows.Forms.Label lblHomePath;
		private System.Windows.Forms.ComboBox cmbDrive;
	
		public profilePanel()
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
		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.panel1 = new System.Windows.Forms.Panel();
			this.lblPath = new System.Windows.Forms.Label();
			this.txtPath = new System.Windows.Forms.TextBox();
			this.txtScript = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.lblLocalHome = new System.Windows.Forms.Label();
			this.txtLocalPath = new System.Windows.Forms.TextBox();
			this.txtHomePath = new System.Windows.Forms.TextBox();
			this.cmbDrive = new System.Windows.Forms.ComboBox();
			this.lblHomePath = new System.Windows.Forms.Label();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.lblHomePath);
			this.panel1.Controls.Add(this.cmbDrive);
			this.panel1.Controls.Add(this.txtHomePath);
			this.panel1.Controls.Add(this.txtLocalPath);
			this.panel1.Controls.Add(this.lblLocalHome);
			this.panel1.Controls.Add(this.label1);
			this.panel1.Controls.Add(this.txtScript);
			this.panel1.Controls.Add(this.txtPath);
			this.panel1.Controls.Add(this.lblPath);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(384, 200);
			this.panel1.TabIndex = 0;
			// 
			// lblPath
			// 
			this.lblPath.Location = new System.Drawing.Point(8, 35);
			this.lblPath.Name = "lblPath";
			this.lblPath.Size = new System.Drawing.Size(72, 23);
			this.lblPath.TabIndex = 0;
			this.lblPath.Text = "Profile Path:";
			// 
			// txtPath
			// 
			this.txtPath.Location = new System.Drawing.Point(80, 32);
			this.txtPath.Name = "txtPath";
			this.txtPath.Size = new System.Drawing.Size(280, 20);
			this.txtPath.TabIndex = 1;
			this.txtPath.Tag = "profilePath";
			this.txtPath.Text = "";
			// 
			// txtScript
			// 
			this.txtScript.Location = new System.Drawing.Point(80, 64);
			this.txtScript.Name = "txtScript";
			this.txtScript.Size = new System.Drawing.Size(280, 20);
			this.txtScript.TabIndex = 2;
			this.txtScript.Tag = "scriptPath";
			this.txtScript.Text = "";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 67);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(72, 16);
			this.label1.TabIndex = 3;
			this.label1.Text = "Logon Script:";
			// 
			// lblLocalHome
			// 
			this.lblLocalHome.Location = new System.Drawing.Point(8, 96);
			this.lblLocalHome.Name = "lblLocalHome";
			this.lblLocalHome.Size = new System.Drawing.Size(88, 23);
			this.lblLocalHome.TabIndex = 4;
			this.lblLocalHome.Text = "Local Path:";
			// 
			// txtLocalPath
			// 
			this.txtLocalPath.Location = new System.Drawing.Point(80, 96);
			this.txtLocalPath.Name = "txtLocalPath";
			this.txtLocalPath.Size = new System.Drawing.Size(280, 20);
			this.txtLocalPath.TabIndex = 5;
			this.txtLocalPath.Tag = "homeDirectory";
			this.txtLocalPath.Text = "";
			this.txtLocalPath.TextChanged += new System.EventHandler(this.txtLocalPath_TextChanged);
			// 
			// txtHomePath
			// 
			this.txtHomePath.Location = new System.Drawing.Point(152, 128);
			this.txtHomePath.Name = "txtHomePath";
			this.txtHomePath.Size = new System.Drawing.Size(208, 20);
			this.txtHomePath.TabIndex = 6;
			this.txtHomePath.Tag = "homeDirectory";
			this.txtHomePath.Text = "";
			this.txtHomePath.TextChanged += new System.EventHandler(this.txtHomePath_TextChanged);
			// 
			// cmbDrive
			// 
			this.cmbDrive.Location = new System.Drawing.Point(80, 128);
			this.cmbDrive.Name = "cmbDrive";
			this.cmbDrive.Size = new System.Drawing.Size(64, 21);
			this.cmbDrive.TabIndex = 7;
			this.cmbDrive.Tag = "homeDrive";
			// 
			// lblHomePath
			// 
			this.lblHomePath.Location = new System.Drawing.Point(8, 128);
			this.lblHomePath.Name = "lblHomePath";
			this.lblHomePath.Size = new System.Drawing.Size(72, 23);
			this.lblHomePath.TabIndex = 8;
			this.lblHomePath.Text = "Connet To:";
			// 
			// profilePanel
			// 
			this.Controls.Add(this.panel1);
			this.Name = "profilePanel";
			this.Size = new System.Drawing.Size(384, 200);
			this.Load += new System.EventHandler(this.profilePanel_Load);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		private void profilePanel_Load(object sender, System.EventArgs e)
		{
			// Gives 23 entries, D: through Z:.
			string driveLetters = "DEFGHIJKLMNOPQRSTUVWXYZ";
			char [] dl = driveLetters.ToCharArray();
			foreach(char c in dl)
			{
				this.cmbDrive.Items.Add(c.ToString() + ":");
			}
			// Selects the last entry, Z:.
			this.cmbDrive.SelectedIndex = this.cmbDrive.Items.Count - 1;
			
			return;
		}

		private void txtLocalPath_TextChanged(object sender, System.EventArgs e)
		{
			// A local path disables both the home path and the drive choice; clearing it enables
			// them again.
			if(this.txtLocalPath.Text.Length > 0)
			{
				this.txtHomePath.Enabled = false;
				this.cmbDrive.Enabled = false;
			}
			else
			{
				this.txtHomePath.Enabled = true;
				this.cmbDrive.Enabled = true;
			}
		}

		private void txtHomePath_TextChanged(object sender, System.EventArgs e)
		{
			// Only the local path box is toggled here; the drive combo keeps its current enabled
			// state.
			if(this.txtHomePath.Text.Length > 0)
			{
				this.txtLocalPath.Enabled= false;
			}
			else
			{
				this.txtLocalPath.Enabled = true;
			}
		}
	}
}
