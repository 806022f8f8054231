/*
 * Modal logon dialog whose OK and Cancel buttons set DialogResult, so the caller should read the
 * three values only after ShowDialog returns OK.
 */
using System;
using System.Windows.Forms;

namespace WinRadar
{
	/// <summary>
	/// Asks for the user name, password and domain that NetworkConnection tries after an access
	/// denied. An empty domain keeps the caller's domain.
	/// </summary>
	public class UserPromptForm : System.Windows.Forms.Form
	{
		#region Controls
		private System.Windows.Forms.Label lblUser;
		private System.Windows.Forms.Label lblPassword;
		private System.Windows.Forms.Label lblDomain;
		private System.Windows.Forms.TextBox txtUser;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.TextBox txtDomain;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		#endregion

		public UserPromptForm()
		{
			InitializeComponent();
		}

		#region Properties
		/// <summary>
		/// The properties read the text boxes directly, so they return whatever the boxes currently
		/// hold, including an empty string when a box was left blank.
		/// </summary>
		public string pUserName
		{
			get{ return txtUser.Text; }
		}

		public string pPassword
		{
			get{ return txtPassword.Text; }
		}

		public string pDomainName
		{
			get{ return txtDomain.Text; }
		}
		#endregion

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblUser = new System.Windows.Forms.Label();
			this.lblPassword = new System.Windows.Forms.Label();
			this.lblDomain = new System.Windows.Forms.Label();
			this.txtUser = new System.Windows.Forms.TextBox();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.txtDomain = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// lblUser
			this.lblUser.Location = new System.Drawing.Point(8, 12);
			this.lblUser.Name = "lblUser";
			this.lblUser.Size = new System.Drawing.Size(72, 16);
			this.lblUser.Text = "User name:";
			// lblPassword
			this.lblPassword.Location = new System.Drawing.Point(8, 40);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.Size = new System.Drawing.Size(72, 16);
			this.lblPassword.Text = "Password:";
			// lblDomain
			this.lblDomain.Location = new System.Drawing.Point(8, 68);
			this.lblDomain.Name = "lblDomain";
			this.lblDomain.Size = new System.Drawing.Size(72, 16);
			this.lblDomain.Text = "Domain:";
			// txtUser
			this.txtUser.Location = new System.Drawing.Point(88, 8);
			this.txtUser.Name = "txtUser";
			this.txtUser.Size = new System.Drawing.Size(176, 20);
			this.txtUser.TabIndex = 0;
			// txtPassword
			this.txtPassword.Location = new System.Drawing.Point(88, 36);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new System.Drawing.Size(176, 20);
			this.txtPassword.TabIndex = 1;
			// txtDomain
			this.txtDomain.Location = new System.Drawing.Point(88, 64);
			this.txtDomain.Name = "txtDomain";
			this.txtDomain.Size = new System.Drawing.Size(176, 20);
			this.txtDomain.TabIndex = 2;
			// btnOK
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(108, 96);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "OK";
			// btnCancel
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(189, 96);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel";
			// UserPromptForm
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(272, 128);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.lblUser, this.lblPassword, this.lblDomain, this.txtUser, this.txtPassword,
				this.txtDomain, this.btnOK, this.btnCancel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UserPromptForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "WinRadar Logon";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
