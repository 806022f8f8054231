/*
 * A user control whose docked panel holds labelled text boxes for street, P.O. box, city, state
 * and postal code, plus a country combo box. Each input carries a short key string in its Tag
 * (streetAddress, postOfficeBox, l, st, postalCode, co), and a host can read those keys from the
 * controls. OnlyPanel hands out the panel so a host can read or reparent the inputs.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Resources;
using System.DirectoryServices;

namespace userlib
{
	/// <summary>
	/// Summary description for addrPanel.
	/// </summary>
	public class addrPanel: System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Panel panel1;

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Returns the same panel1 instance every time, which holds all twelve labels and inputs.
		/// </summary>
		public Panel OnlyPanel 
		{
			get { return panel1; }
		}
		private System.Windows.Forms.Label lblStreet;
		private System.Windows.Forms.Label lblCity;
		private System.Windows.Forms.Label lblState;
		private System.Windows.Forms.Label lblPostal;
		private System.Windows.Forms.Label lblCountry;
		private System.Windows.Forms.Label lblPOBox;
		private System.Windows.Forms.TextBox txtStreet;
		private System.Windows.Forms.TextBox txtPOBox;
		private System.Windows.Forms.TextBox txtCity;
		private System.Windows.Forms.TextBox txtState;
		private System.Windows.Forms.TextBox txtPostal;
		private System.Windows.Forms.ComboBox cmbCountry;
	
		public addrPanel()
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
			this.cmbCountry = new System.Windows.Forms.ComboBox();
			this.txtPostal = new System.Windows.Forms.TextBox();
			this.txtState = new System.Windows.Forms.TextBox();
			this.txtCity = new System.Windows.Forms.TextBox();
			this.txtPOBox = new System.Windows.Forms.TextBox();
			this.txtStreet = new System.Windows.Forms.TextBox();
			this.lblPOBox = new System.Windows.Forms.Label();
			this.lblCountry = new System.Windows.Forms.Label();
			this.lblPostal = new System.Windows.Forms.Label();
			this.lblState = new System.Windows.Forms.Label();
			this.lblCity = new System.Windows.Forms.Label();
			this.lblStreet = new System.Windows.Forms.Label();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.cmbCountry);
			this.panel1.Controls.Add(this.txtPostal);
			this.panel1.Controls.Add(this.txtState);
			this.panel1.Controls.Add(this.txtCity);
			this.panel1.Controls.Add(this.txtPOBox);
			this.panel1.Controls.Add(this.txtStreet);
			this.panel1.Controls.Add(this.lblPOBox);
			this.panel1.Controls.Add(this.lblCountry);
			this.panel1.Controls.Add(this.lblPostal);
			this.panel1.Controls.Add(this.lblState);
			this.panel1.Controls.Add(this.lblCity);
			this.panel1.Controls.Add(this.lblStreet);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(384, 200);
			this.panel1.TabIndex = 0;
			// 
			// cmbCountry
			// 
			this.cmbCountry.Location = new System.Drawing.Point(104, 168);
			this.cmbCountry.Name = "cmbCountry";
			this.cmbCountry.Size = new System.Drawing.Size(264, 21);
			this.cmbCountry.TabIndex = 11;
			this.cmbCountry.Tag = "co";
			this.cmbCountry.Text = "-------------------------  Use Current  ------------------------------";
			// 
			// txtPostal
			// 
			this.txtPostal.Location = new System.Drawing.Point(104, 136);
			this.txtPostal.Name = "txtPostal";
			this.txtPostal.Size = new System.Drawing.Size(264, 20);
			this.txtPostal.TabIndex = 10;
			this.txtPostal.Tag = "postalCode";
			this.txtPostal.Text = "";
			// 
			// txtState
			// 
			this.txtState.Location = new System.Drawing.Point(104, 104);
			this.txtState.Name = "txtState";
			this.txtState.Size = new System.Drawing.Size(264, 20);
			this.txtState.TabIndex = 9;
			this.txtState.Tag = "st";
			this.txtState.Text = "";
			// 
			// txtCity
			// 
			this.txtCity.Location = new System.Drawing.Point(104, 72);
			this.txtCity.Name = "txtCity";
			this.txtCity.Size = new System.Drawing.Size(264, 20);
			this.txtCity.TabIndex = 8;
			this.txtCity.Tag = "l";
			this.txtCity.Text = "";
			// 
			// txtPOBox
			// 
			this.txtPOBox.Location = new System.Drawing.Point(104, 40);
			this.txtPOBox.Name = "txtPOBox";
			this.txtPOBox.Size = new System.Drawing.Size(264, 20);
			this.txtPOBox.TabIndex = 7;
			this.txtPOBox.Tag = "postOfficeBox";
			this.txtPOBox.Text = "";
			// 
			// txtStreet
			// 
			this.txtStreet.Location = new System.Drawing.Point(104, 8);
			this.txtStreet.Name = "txtStreet";
			this.txtStreet.Size = new System.Drawing.Size(264, 20);
			this.txtStreet.TabIndex = 6;
			this.txtStreet.Tag = "streetAddress";
			this.txtStreet.Text = "";
			// 
			// lblPOBox
			// 
			this.lblPOBox.Location = new System.Drawing.Point(8, 43);
			this.lblPOBox.Name = "lblPOBox";
			this.lblPOBox.Size = new System.Drawing.Size(56, 16);
			this.lblPOBox.TabIndex = 5;
			this.lblPOBox.Text = "P.O. Box:";
			// 
			// lblCountry
			// 
			this.lblCountry.Location = new System.Drawing.Point(8, 171);
			this.lblCountry.Name = "lblCountry";
			this.lblCountry.Size = new System.Drawing.Size(88, 16);
			this.lblCountry.TabIndex = 4;
			this.lblCountry.Text = "Country/Region:";
			// 
			// lblPostal
			// 
			this.lblPostal.Location = new System.Drawing.Point(8, 139);
			this.lblPostal.Name = "lblPostal";
			this.lblPostal.Size = new System.Drawing.Size(40, 16);
			this.lblPostal.TabIndex = 3;
			this.lblPostal.Text = "Postal:";
			// 
			// lblState
			// 
			this.lblState.Location = new System.Drawing.Point(8, 107);
			this.lblState.Name = "lblState";
			this.lblState.Size = new System.Drawing.Size(88, 16);
			this.lblState.TabIndex = 2;
			this.lblState.Text = "State/Province:";
			// 
			// lblCity
			// 
			this.lblCity.Location = new System.Drawing.Point(8, 75);
			this.lblCity.Name = "lblCity";
			this.lblCity.Size = new System.Drawing.Size(32, 16);
			this.lblCity.TabIndex = 1;
			this.lblCity.Text = "City:";
			// 
			// lblStreet
			// 
			this.lblStreet.Location = new System.Drawing.Point(8, 11);
			this.lblStreet.Name = "lblStreet";
			this.lblStreet.Size = new System.Drawing.Size(48, 16);
			this.lblStreet.TabIndex = 0;
			this.lblStreet.Text = "Street:";
			// 
			// addrPanel
			// 
			this.Controls.Add(this.panel1);
			this.Load += new System.EventHandler(this.addrPanel_Load);
			this.Name = "addrPanel";
			this.Size = new System.Drawing.Size(384, 200);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		private void addrPanel_Load(object Sender, System.EventArgs e)
		{
			// The list gets its only item here, on Load, so it stays empty until the control is
			// first shown.
			this.cmbCountry.Items.Add("Test");
			return;
		}
		
	}
}
