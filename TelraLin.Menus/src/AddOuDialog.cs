/*
 * Takes a name and, on OK, adds an organizationalUnit under the container given to the
 * constructor, with an OU= rather than CN= relative name. No other attributes are set before
 * CommitChanges. A failure is shown in a message box and the dialog stays open for another try.
 */
using System;
using System.Windows.Forms;
using System.DirectoryServices;

namespace TelraLin.Menus
{
	/// <summary>
	/// New organizational unit under the container it is given; OK returns once it is created.
	/// </summary>
	public class AddOuDialog : System.Windows.Forms.Form
	{
		#region Member Variables
		private DirectoryEntry Container_;
		private System.Windows.Forms.Label lblName;
		private System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		#endregion

		#region Constructors/Destructors
		public AddOuDialog(DirectoryEntry container)
		{
			InitializeComponent();
			Container_ = container;
		}
		#endregion

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblName = new System.Windows.Forms.Label();
			this.txtName = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblName
			// 
			this.lblName.Location = new System.Drawing.Point(8, 12);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(64, 16);
			this.lblName.Text = "Name:";
			// 
			// txtName
			// 
			this.txtName.Location = new System.Drawing.Point(72, 8);
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size(240, 20);
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(156, 44);
			this.btnOK.Name = "btnOK";
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(237, 44);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Text = "Cancel";
			// 
			// AddOuDialog
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(320, 76);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.lblName, this.txtName, this.btnOK, this.btnCancel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddOuDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "New Object - Organizational Unit";
			this.ResumeLayout(false);
		}
		#endregion

		#region Services
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			try
			{
				DirectoryEntry newOu = Container_.Children.Add("OU=" + txtName.Text, "organizationalUnit");
				newOu.CommitChanges();
				// Set only after the commit succeeds, so the dialog closes with OK only when the
				// unit exists.
				this.DialogResult = DialogResult.OK;
			}
			catch(Exception ex)
			{
				MessageBox.Show(this, "Could not create the organizational unit for the following reason:\n" + ex.Message, "Create Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		#endregion
	}
}
