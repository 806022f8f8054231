/*
 * Shows the Windows services of one computer and lets the user start, stop or restart the selected
 * one through WMI. GO builds a ManagementScope on the computer's root\cimv2 namespace, optionally
 * with credentials, queries Win32_Service and fills listView1 with each service's name, status and
 * description. The scope is kept in scope_, so GO must run before any button click. Right-clicking
 * a row selects it and enables only the buttons that fit its status text. A button click invokes
 * the WMI methods on the matching service, then re-reads the status to refresh the row and the
 * buttons.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.DirectoryServices;
using System.Management;
using System.Net;

namespace TelraLin.Views
{
    /// <summary>
    /// Example of a Service Manager
    /// </summary>
    public class ServiceListView : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.ToolBar toolBar1;
        private System.Windows.Forms.Splitter splitter1;
        private System.Windows.Forms.ListView listView1;

        private System.Windows.Forms.Button  tbStart = new Button();
        private System.Windows.Forms.Button tbRestart= new Button();
        private System.Windows.Forms.Button tbStop = new Button();

        string ComputerName_;
        ManagementScope scope_;
        /// <summary>
        /// GO passes each credential to ConnectionOptions only when it is non-null and non-empty;
        /// setting either to null or empty leaves that option at its default.
        /// </summary>
        string UserName_ = "exampledomain\\Administrator";
        string Password_ = "<password>";
        public string ComputerName
        {
            set { this.ComputerName_ = value; }
        }
        public string UserName
        {
            set { this.UserName_ = value; }
        }
        public string Password
        {
            set { this.Password_ = value; }
        }
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// The three buttons start disabled and share one Click handler, which tells them apart by
        /// sender. Their x-offsets of 0, 80 and 160 place them side by side in the toolbar.
        /// </summary>
        public ServiceListView(string ComputerName)
        {
            ComputerName_ = ComputerName;
            InitializeComponent();
            this.listView1.MouseUp += new MouseEventHandler(listView1_MouseUp);
            tbStart.Text = "Start";
            tbStart.Click += new EventHandler(tbService_Click);
            tbStart.Enabled = false;
            this.toolBar1.Controls.Add(tbStart);

            tbRestart.Text = "Restart";
            tbRestart.Enabled = false;
            Point p = new Point(80, 0);
            tbRestart.Location = p;
            tbRestart.Click += new EventHandler(tbService_Click);
            this.toolBar1.Controls.Add(tbRestart);

            tbStop.Text = "Stop";
            tbStop.Enabled = false;
            p = new Point(160, 0);
            tbStop.Location = p;
            tbStop.Click += new EventHandler(tbService_Click);
            this.toolBar1.Controls.Add(tbStop);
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

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.toolBar1 = new System.Windows.Forms.ToolBar();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.listView1 = new System.Windows.Forms.ListView();
            this.SuspendLayout();
            // 
            // toolBar1
            // 
            this.toolBar1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.toolBar1.ButtonSize = new System.Drawing.Size(39, 23);
            this.toolBar1.DropDownArrows = true;
            this.toolBar1.Location = new System.Drawing.Point(0, 0);
            this.toolBar1.Name = "toolBar1";
            this.toolBar1.ShowToolTips = true;
            this.toolBar1.Size = new System.Drawing.Size(672, 31);
            this.toolBar1.TabIndex = 4;
            // 
            // splitter1
            // 
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitter1.Location = new System.Drawing.Point(0, 31);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(672, 3);
            this.splitter1.TabIndex = 5;
            this.splitter1.TabStop = false;
            // 
            // listView1
            // 
            this.listView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView1.Location = new System.Drawing.Point(0, 34);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(672, 534);
            this.listView1.TabIndex = 6;
            // 
            // ServiceListView
            // 
            this.Controls.Add(this.listView1);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.toolBar1);
            this.Name = "ServiceListView";
            this.Size = new System.Drawing.Size(672, 568);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Gets information about the services on the machine
        /// </summary>
        /// <returns></returns>
        public ListView GO()
        {
            // The list returned is the one that shows the services; each call starts it afresh.
            listView1.Clear();
            // Clear also removes the columns, so they are added again here without duplicates.
            listView1.View = System.Windows.Forms.View.Details;
            listView1.Columns.Add("Name", 175, HorizontalAlignment.Left);
            listView1.Columns.Add("Status", 75, HorizontalAlignment.Left);
            listView1.Columns.Add("Description", 175, HorizontalAlignment.Left);

            /**
            * Change username and password of the connection object if defined.
            **/
            System.Management.ConnectionOptions options = new ConnectionOptions();
            if(UserName_ != null && UserName_ != string.Empty)
            {
                options.Username = UserName_;
            }
            if(Password_ != null && Password_ != string.Empty)
            {
                options.Password = Password_;
            }

            // For example, a computer name of SRV01 gives the WMI path \\SRV01\root\cimv2.
            System.Management.ManagementScope scope = new ManagementScope("\\\\" + ComputerName_ + "\\root\\cimv2", options);
            scope_ = scope;

            /**
            * Connect to the machine.
            **/
            if(ComputerName_.ToUpper() != Dns.GetHostByName("LocalHost").HostName.ToUpper())
            {
                try
                {        
                    scope.Connect();
                }
                catch(Exception e)
                {
                    MessageBox.Show(this, "Cannot connect to remote machine for the following reason:\n" + 
                            e.Message, "Connection Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // On a failed connection, the list is returned with columns but no rows.
                    return listView1;
                }
            }
            System.Management.ObjectQuery query = new System.Management.ObjectQuery("Select DisplayName,Description,State, Started from WIN32_Service");
            System.Management.ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
            System.Management.ManagementObjectCollection services = searcher.Get();
            foreach (ManagementObject service in services)
            {
                ListViewItem item = new ListViewItem();
                item.Text = service["DisplayName"].ToString();
                // A running service is shown as "Started"; otherwise the raw State text is shown,
                // for example "Stopped". The Started value must be non-null for the bool cast.
                if((bool)service["Started"])
                {
                    item.SubItems.Add("Started");
                }
                else if(service["State"] != null)
                {
                    item.SubItems.Add(service["State"].ToString());
                }
                else
                {
                    item.SubItems.Add("");
                }
                if(service["Description"] != null)
                {
                    item.SubItems.Add(service["Description"].ToString());
                }
                else
                {
                    item.SubItems.Add("");
                }

                listView1.Items.Add(item);
            }
            return listView1;
        }

        private void listView1_MouseUp(object sender, MouseEventArgs e)
        {
            if(e.Button == MouseButtons.Right)
            {
                int ypos = e.Y;
                //find item with mousepointer
                ListViewItem item = this.listView1.GetItemAt(5, ypos);

                // All buttons are reset first, so a click on empty space leaves every action
                // disabled.
                listView1.SelectedItems.Clear();
                tbRestart.Enabled = false;
                tbStop.Enabled = false;
                tbStart.Enabled = false;
                if(item != null)
                {

                    //make the item selected
                    item.Selected = true;
                    this.listView1.Select();

                    // Started enables Restart and Stop, and Stopped enables Start. Any other state
                    // text, such as a pending state, leaves all three buttons disabled.
                    if (item.SubItems[1].Text == "Started")
                    {
                        tbRestart.Enabled = true;
                        tbStop.Enabled = true;
                    }
                    else if(item.SubItems[1].Text == "Stopped")
                    {
                        tbStart.Enabled = true;
                    }
                }
                else
                {
                    tbRestart.Enabled = false;
                    tbStop.Enabled = false;
                    tbStart.Enabled = false;
                }
            }
        }

        private void tbService_Click(object sender, System.EventArgs e)
        {
            // Acts on the selected service through GO's scope, then reads its status again.
            ListViewItem item = listView1.SelectedItems[0];
            // This needs a selected row and the scope_ set by GO. The service is matched by its
            // display name, which is the row's text.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope_, new ObjectQuery("Select * from WIN32_Service where DisplayName = '" + item.Text + "'"));
            try
            {
                foreach (ManagementObject service in searcher.Get())
                {
                    // Which calls run depends on the sender. Stop runs only StopService, and Start
                    // runs only StartService. Restart is neither button, so it runs StopService
                    // and then StartService.
                    if(sender != tbStart)
                    {
                        service.InvokeMethod("StopService", null);
                    }
                    if(sender != tbStop)
                    {
                        service.InvokeMethod("StartService", null);
                    }
                }
                foreach (ManagementObject service in searcher.Get())
                {
                    item.SubItems[1].Text = (bool)service["Started"] ? "Started" : service["State"].ToString();
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(this, "Cannot control the service for the following reason:\n" + 
                        ex.Message, "Service Control Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // The buttons are derived again from the refreshed status, so they match the row even
            // when the call failed.
            tbStart.Enabled = item.SubItems[1].Text == "Stopped";
            tbRestart.Enabled = tbStop.Enabled = item.SubItems[1].Text == "Started";
        }
    }
}
