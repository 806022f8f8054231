using System;
using System.Collections;
using System.Windows.Forms;

namespace userlib
{
	/// <summary>
	/// The fields to set on every user: the address and profile panels in two tabs. After OK,
	/// AllValues holds one Fields (the box's Tag and text) for each filled box.
	/// </summary>
	public class updateFields : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TabControl tabFields;
		private System.Windows.Forms.TabPage tabAddress;
		private System.Windows.Forms.TabPage tabProfile;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private userlib.addrPanel addrPanel1;
		private userlib.profilePanel profilePanel1;
		private ArrayList values = new ArrayList();

		public ArrayList AllValues
		{
			get { return values; }
		}

		public updateFields()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.tabFields = new System.Windows.Forms.TabControl();
			this.tabAddress = new System.Windows.Forms.TabPage();
			this.tabProfile = new System.Windows.Forms.TabPage();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.addrPanel1 = new userlib.addrPanel();
			this.profilePanel1 = new userlib.profilePanel();
			this.tabFields.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabFields
			// 
			this.tabFields.Controls.Add(this.tabAddress);
			this.tabFields.Controls.Add(this.tabProfile);
			this.tabFields.Location = new System.Drawing.Point(8, 8);
			this.tabFields.Name = "tabFields";
			this.tabFields.Size = new System.Drawing.Size(392, 226);
			this.tabFields.TabIndex = 0;
			// 
			// tabAddress
			// 
			this.tabAddress.Controls.Add(this.addrPanel1.OnlyPanel);
			this.tabAddress.Name = "tabAddress";
			this.tabAddress.Text = "Address";
			// 
			// tabProfile
			// 
			this.tabProfile.Controls.Add(this.profilePanel1.OnlyPanel);
			this.tabProfile.Name = "tabProfile";
			this.tabProfile.Text = "Profile";
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(244, 242);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(324, 242);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// updateFields
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(408, 275);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.tabFields);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "updateFields";
			this.ShowInTaskbar = false;
			this.Text = "Update Users - Set Fields";
			this.Load += new System.EventHandler(this.updateFields_Load);
			this.tabFields.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		private void updateFields_Load(object sender, System.EventArgs e)
		{
			// Only the panels are shown, so the controls are created here to run their own Load,
			// which fills the country and drive lists.
			this.addrPanel1.CreateControl();
			this.profilePanel1.CreateControl();
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			this.values.Clear();
			AddValues(this.addrPanel1.OnlyPanel);
			AddValues(this.profilePanel1.OnlyPanel);
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}

		/// <summary>
		/// Skips empty and disabled boxes (the local path and the home path disable each other),
		/// the country while it still reads "Use Current", and the drive without a home path.
		/// </summary>
		private void AddValues(Panel panel)
		{
			Control drive = null;
			bool home = false;
			foreach (Control c in panel.Controls)
			{
				if (c.Tag == null || !c.Enabled || c.Text.Length == 0)
					continue;
				if (c.Tag.ToString() == "homeDrive")
					drive = c;
				else if (c.Tag.ToString() != "co" || c.Text.IndexOf("Use Current") == -1)
					AddValue(c);
				home = home || c.Tag.ToString() == "homeDirectory";
			}
			if (drive != null && home)
				AddValue(drive);
		}

		private void AddValue(Control c)
		{
			Fields f = new Fields();
			f.FieldName = c.Tag.ToString();
			f.Value = c.Text;
			this.values.Add(f);
		}
	}
}
