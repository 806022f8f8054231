/*
 * Takes names and a logon name and, on OK, creates a user-type object under the given container.
 * It sets the CN from the full name, optional givenName and sn, displayName, sAMAccountName and a
 * userPrincipalName. The principal name's suffix is built from the container's own distinguished
 * name, so that name must contain DC= parts. The full name follows the first and last boxes as
 * they change. A failure at any step is shown and leaves the dialog open.
 */
using System;
using System.Windows.Forms;
using System.DirectoryServices;

namespace TelraLin.Menus
{
	/// <summary>
	/// New user under the container it is given. The caller's title decides the class: an
	/// inetOrgPerson for "New Object - InetOrgPerson", else a user. OK returns once it is created.
	/// </summary>
	public class AddUser : System.Windows.Forms.Form
	{
		#region Member Variables
		private DirectoryEntry Container_;
		private System.Windows.Forms.Label lblFirst;
		private System.Windows.Forms.TextBox txtFirst;
		private System.Windows.Forms.Label lblLast;
		private System.Windows.Forms.TextBox txtLast;
		private System.Windows.Forms.Label lblFull;
		private System.Windows.Forms.TextBox txtFull;
		private System.Windows.Forms.Label lblLogon;
		private System.Windows.Forms.TextBox txtLogon;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		#endregion

		#region Constructors/Destructors
		public AddUser(DirectoryEntry container)
		{
			InitializeComponent();
			Container_ = container;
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
			this.lblLogon = new System.Windows.Forms.Label();
			this.txtLogon = new System.Windows.Forms.TextBox();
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
			// lblLogon
			// 
			this.lblLogon.Location = new System.Drawing.Point(8, 96);
			this.lblLogon.Name = "lblLogon";
			this.lblLogon.Size = new System.Drawing.Size(104, 16);
			this.lblLogon.Text = "User logon name:";
			// 
			// txtLogon
			// 
			this.txtLogon.Location = new System.Drawing.Point(112, 92);
			this.txtLogon.Name = "txtLogon";
			this.txtLogon.Size = new System.Drawing.Size(200, 20);
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(156, 128);
			this.btnOK.Name = "btnOK";
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(237, 128);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Text = "Cancel";
			// 
			// AddUser
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(320, 160);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.lblFirst, this.txtFirst, this.lblLast, this.txtLast, this.lblFull,
				this.txtFull, this.lblLogon, this.txtLogon, this.btnOK, this.btnCancel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddUser";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "New Object - User";
			this.ResumeLayout(false);
		}
		#endregion

		#region Services
		//  Typing a first or last name fills in the full name.
		private void txtName_TextChanged(object sender, System.EventArgs e)
		{
			txtFull.Text = (txtFirst.Text + " " + txtLast.Text).Trim();
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			string className = "user";
			// The object class comes from the form's title. Only this exact title selects
			// inetOrgPerson; any other title keeps user.
			if ( this.Text == "New Object - InetOrgPerson" )
			{
				className = "inetOrgPerson";
			}
			try
			{
				string dn = Container_.Properties["distinguishedName"].Value.ToString();
				// Takes the text from the first DC= on and turns it into a dotted name:
				// "OU=Staff,DC=corp,DC=local" gives "corp.local".
				string domain = dn.Substring(dn.IndexOf("DC=")).Replace(",DC=",".").Replace("DC=","");
				DirectoryEntry newUser = Container_.Children.Add("CN=" + txtFull.Text, className);
				if ( txtFirst.Text != "" )
				{
					newUser.Properties["givenName"].Value = txtFirst.Text;
				}
				if ( txtLast.Text != "" )
				{
					newUser.Properties["sn"].Value = txtLast.Text;
				}
				newUser.Properties["displayName"].Value = txtFull.Text;
				newUser.Properties["sAMAccountName"].Value = txtLogon.Text;
				newUser.Properties["userPrincipalName"].Value = txtLogon.Text + "@" + domain;
				newUser.CommitChanges();
				this.DialogResult = DialogResult.OK;
			}
			catch(Exception ex)
			{
				MessageBox.Show(this, "Could not create the user for the following reason:\n" + ex.Message, "Create Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		#endregion
	}
}
