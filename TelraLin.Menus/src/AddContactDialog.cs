/*
 * Takes first, last and full names and, on OK, creates a contact under the container set through
 * DirEntry, which must be set before OK is pressed. The full-name box follows the other two as
 * they change but can still be edited. Its text becomes both the CN and displayName. Errors from
 * adding or committing are shown in a message box and keep the dialog open.
 */
using System;
using System.Windows.Forms;
using System.DirectoryServices;

namespace TelraLin.Menus
{
	/// <summary>
	/// New contact under the container set in DirEntry; OK returns once it is created.
	/// </summary>
	public class AddContactDialog : System.Windows.Forms.Form
	{
		#region Member Variables
		private DirectoryEntry DirEntry_;
		private System.Windows.Forms.Label lblFirst;
		private System.Windows.Forms.TextBox txtFirst;
		private System.Windows.Forms.Label lblLast;
		private System.Windows.Forms.TextBox txtLast;
		private System.Windows.Forms.Label lblFull;
		private System.Windows.Forms.TextBox txtFull;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		#endregion

		#region Constructors/Destructors
		public AddContactDialog()
		{
			InitializeComponent();
		}
		#endregion

		#region Properties
		/// <summary>
		/// The container the contact is created in.
		/// </summary>
		public DirectoryEntry DirEntry
		{
			get{ return DirEntry_; }
			set{ DirEntry_ = value; }
		}
		#endregion

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblFirst = new System.Windows.Forms.Label();
			this.txtFirst = new System.Windows.Forms.TextBox();
			this.lblLast = new System.Windows.Forms.Label();
			this.txtLast = new System.Windows.Forms.TextBox();
			this.lblFull = new System.Windows.Forms.Label();
			this.txtFull = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblFirst
			// 
			this.lblFirst.Location = new System.Drawing.Point(8, 12);
			this.lblFirst.Name = "lblFirst";
			this.lblFirst.Size = new System.Drawing.Size(104, 16);
			this.lblFirst.Text = "First name:";
			// 
			// txtFirst
			// 
			this.txtFirst.Location = new System.Drawing.Point(112, 8);
			this.txtFirst.Name = "txtFirst";
			this.txtFirst.Size = new System.Drawing.Size(200, 20);
			this.txtFirst.TextChanged += new System.EventHandler(this.txtName_TextChanged);
			// 
			// lblLast
			// 
			this.lblLast.Location = new System.Drawing.Point(8, 40);
			this.lblLast.Name = "lblLast";
			this.lblLast.Size = new System.Drawing.Size(104, 16);
			this.lblLast.Text = "Last name:";
			// 
			// txtLast
			// 
			this.txtLast.Location = new System.Drawing.Point(112, 36);
			this.txtLast.Name = "txtLast";
			this.txtLast.Size = new System.Drawing.Size(200, 20);
			this.txtLast.TextChanged += new System.EventHandler(this.txtName_TextChanged);
			// 
			// lblFull
			// 
			this.lblFull.Location = new System.Drawing.Point(8, 68);
			this.lblFull.Name = "lblFull";
			this.lblFull.Size = new System.Drawing.Size(104, 16);
			this.lblFull.Text = "Full name:";
			// 
			// txtFull
			// 
			this.txtFull.Location = new System.Drawing.Point(112, 64);
			this.txtFull.Name = "txtFull";
			this.txtFull.Size = new System.Drawing.Size(200, 20);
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
			// AddContactDialog
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(320, 132);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.lblFirst, this.txtFirst, this.lblLast, this.txtLast, this.lblFull,
				this.txtFull, this.btnOK, this.btnCancel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddContactDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "New Object - Contact";
			this.ResumeLayout(false);
		}
		#endregion

		#region Services
		//  Typing a first or last name fills in the full name.
		private void txtName_TextChanged(object sender, System.EventArgs e)
		{
			// Trim drops the joining space when one side is empty: "Ann" and "" give "Ann", not
			// "Ann ".
			txtFull.Text = (txtFirst.Text + " " + txtLast.Text).Trim();
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			try
			{
				DirectoryEntry newContact = DirEntry_.Children.Add("CN=" + txtFull.Text, "contact");
				// Empty first or last names are left unset rather than written as empty values.
				if ( txtFirst.Text != "" )
				{
					newContact.Properties["givenName"].Value = txtFirst.Text;
				}
				if ( txtLast.Text != "" )
				{
					newContact.Properties["sn"].Value = txtLast.Text;
				}
				newContact.Properties["displayName"].Value = txtFull.Text;
				newContact.CommitChanges();
				this.DialogResult = DialogResult.OK;
			}
			catch(Exception ex)
			{
				MessageBox.Show(this, "Could not create the contact for the following reason:\n" + ex.Message, "Create Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		#endregion
	}
}
