/*
 * Builds a fixed About dialog whose label shows the product name and version on two lines. The
 * label is filled only after InitializeComponent creates it, and OK closes the dialog.
 */
using System;
using System.Windows.Forms;

namespace WinRadar
{
	/// <summary>
	/// Shows the program's name and version.
	/// </summary>
	public class HelpAboutForm : System.Windows.Forms.Form
	{
		#region Controls
		private System.Windows.Forms.Label lblName;
		private System.Windows.Forms.Button btnOK;
		#endregion

		public HelpAboutForm()
		{
			InitializeComponent();
			this.lblName.Text = Application.ProductName + System.Environment.NewLine
				+ "Version " + Application.ProductVersion;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblName = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// lblName
			this.lblName.Location = new System.Drawing.Point(8, 8);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(256, 40);
			this.lblName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// btnOK
			this.btnOK.Location = new System.Drawing.Point(98, 56);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 0;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// HelpAboutForm
			this.AcceptButton = this.btnOK;
			this.ClientSize = new System.Drawing.Size(272, 88);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {this.lblName, this.btnOK});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "HelpAboutForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "About";
			this.ResumeLayout(false);
		}
		#endregion

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
	}
}
