/*
 * Takes a group name, scope and type. On OK it combines the two list choices into one groupType
 * value and creates the group under the given container, using the name as both CN and
 * sAMAccountName. The constructor preselects list items so SelectedIndex is never -1 when OK
 * indexes the scope table. Add or commit failures are reported and the dialog stays open.
 */
using System;
using System.Windows.Forms;
using System.DirectoryServices;

namespace TelraLin.Menus
{
	/// <summary>
	/// New group under the container it is given, with its scope and type written as groupType;
	/// OK returns once it is created.
	/// </summary>
	public class AddGroupDialog : System.Windows.Forms.Form
	{
		#region Member Variables
		private DirectoryEntry Container_;
		private System.Windows.Forms.Label lblName;
		private System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.Label lblScope;
		private System.Windows.Forms.ComboBox cmbScope;
		private System.Windows.Forms.Label lblType;
		private System.Windows.Forms.ComboBox cmbType;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		#endregion

		#region Constructors/Destructors
		public AddGroupDialog(DirectoryEntry container)
		{
			InitializeComponent();
			Container_ = container;
			// Global and Security, as a new group starts out.
			cmbScope.SelectedIndex = 1;
			cmbType.SelectedIndex = 0;
		}
		#endregion

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblName = new System.Windows.Forms.Label();
			this.txtName = new System.Windows.Forms.TextBox();
			this.lblScope = new System.Windows.Forms.Label();
			this.cmbScope = new System.Windows.Forms.ComboBox();
			this.lblType = new System.Windows.Forms.Label();
			this.cmbType = new System.Windows.Forms.ComboBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblName
			// 
			this.lblName.Location = new System.Drawing.Point(8, 12);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(88, 16);
			this.lblName.Text = "Group name:";
			// 
			// txtName
			// 
			this.txtName.Location = new System.Drawing.Point(96, 8);
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size(216, 20);
			// 
			// lblScope
			// 
			this.lblScope.Location = new System.Drawing.Point(8, 40);
			this.lblScope.Name = "lblScope";
			this.lblScope.Size = new System.Drawing.Size(88, 16);
			this.lblScope.Text = "Group scope:";
			// 
			// cmbScope
			// 
			this.cmbScope.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbScope.Items.AddRange(new object[] {"Domain local", "Global", "Universal"});
			this.cmbScope.Location = new System.Drawing.Point(96, 36);
			this.cmbScope.Name = "cmbScope";
			this.cmbScope.Size = new System.Drawing.Size(216, 21);
			// 
			// lblType
			// 
			this.lblType.Location = new System.Drawing.Point(8, 68);
			this.lblType.Name = "lblType";
			this.lblType.Size = new System.Drawing.Size(88, 16);
			this.lblType.Text = "Group type:";
			// 
			// cmbType
			// 
			this.cmbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbType.Items.AddRange(new object[] {"Security", "Distribution"});
			this.cmbType.Location = new System.Drawing.Point(96, 64);
			this.cmbType.Name = "cmbType";
			this.cmbType.Size = new System.Drawing.Size(216, 21);
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(156, 100);
			this.btnOK.Name = "btnOK";
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(237, 100);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Text = "Cancel";
			// 
			// AddGroupDialog
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(320, 132);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.lblName, this.txtName, this.lblScope, this.cmbScope, this.lblType,
				this.cmbType, this.btnOK, this.btnCancel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddGroupDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "New Object - Group";
			this.ResumeLayout(false);
		}
		#endregion

		#region Services
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// groupType: 0x4 domain local, 0x2 global, 0x8 universal, plus 0x80000000 for a
			// security group.
			int[] scopes = new int[] {0x4, 0x2, 0x8};
			// The index picks from scopes, so the array's order must match the combo items: Domain
			// local, Global, Universal.
			int groupType = scopes[cmbScope.SelectedIndex];
			if ( cmbType.SelectedIndex == 0 )
			{
				// unchecked lets the high bit fit into an int. A global security group gives 0x2 |
				// 0x80000000, that is -2147483646.
				groupType = groupType | unchecked((int)0x80000000);
			}
			try
			{
				DirectoryEntry newGroup = Container_.Children.Add("CN=" + txtName.Text, "group");
				newGroup.Properties["sAMAccountName"].Value = txtName.Text;
				newGroup.Properties["groupType"].Value = groupType;
				newGroup.CommitChanges();
				this.DialogResult = DialogResult.OK;
			}
			catch(Exception ex)
			{
				MessageBox.Show(this, "Could not create the group for the following reason:\n" + ex.Message, "Create Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		#endregion
	}
}
