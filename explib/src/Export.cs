/*
 * Exports Active Directory objects from a Windows Forms window. At load it builds a checkable tree
 * of directory containers from the entry with an empty path, a list of object types, and preview
 * columns read from options.xml beside the assembly. Checking object types builds an LDAP filter
 * in the toolbar text box, which the user can also type freely. Preview and Export both call
 * DataToExport, which searches one level under each checked container with that filter and leaves
 * a single table of string attributes in returnDataSet. The threadsRunning and dialogOpen flags
 * stop tasks from overlapping and control whether the form may close.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Data;
using System.DirectoryServices;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Reflection;
using Microsoft.Win32;

namespace explib
{
    /// <summary>
    /// Summary description for Export.
    /// </summary>
    public class Export : System.Windows.Forms.Form
    {

        #region Private Variables
        /// <summary>
        /// Credentials passed to every DirectoryEntry in this form. The constructor sets both to
        /// null, so only values given through Username and Password after construction take effect.
        /// </summary>
        private string username_ = "administrator";
        private string password_ = "YOUR_PASSWORD";
        private string Path_;

        /// <summary>
        /// Created here, not in InitializeComponent, and placed inside the toolbar by
        /// InitializeToolBar. Its text is the LDAP filter that DataToExport passes to every search.
        /// </summary>
        private System.Windows.Forms.TextBox txtFilter = new TextBox();
        private StatusBarPanel progpanel = new StatusBarPanel();
        /// <summary>
        /// Added to the status bar when Preview or Export is clicked. DataToExport sets its range
        /// to the number of checked containers.
        /// </summary>
        private ProgressBar pg = new ProgressBar();
        private ArrayList ColumnHeads = new ArrayList();

        /// <summary>
        /// bools which help with application flow
        /// </summary>
        private bool threadsRunning = false;
        /// <summary>
        /// True while the Options dialog or the save dialog is showing. Export_Closing and
        /// ExportToFile check it.
        /// </summary>
        private bool dialogOpen = false;

        /// <summary>
        /// used to store the current filter for export use
        /// </summary>
        private string currentFilterString = string.Empty;

        /// <summary>
        /// Replaced at the start of each DataToExport call. After a successful call it holds
        /// exactly one table, whose columns are the configured attribute names.
        /// </summary>
        private DataSet returnDataSet = new DataSet();
        /// <summary>
        /// False while lstObjects_ItemCheck rewrites txtFilter. This way txtFilter_TextChanged
        /// treats only other text changes as typing.
        /// </summary>
        private bool textTyped = true;

        private ArrayList filterList = new ArrayList();
        /// <summary>
        /// Set to false while code changes check boxes, so lstObjects_ItemCheck ignores those
        /// changes and reacts only to the user.
        /// </summary>
        private bool mouseClicked = true;

        /// <summary>
        /// arraylist which holds all of the checked
        /// nodes path for processing in the export
        /// dataset
        /// </summary>
        private System.Collections.ArrayList checkednodes_ = new System.Collections.ArrayList();
        #endregion

        #region Public Variables
        /// <summary>
        /// Must be set before the form loads. Export_Load finds the node with FindTreeNode using a
        /// case-sensitive exact match on the tag.
        /// </summary>
        public string Path
        {
            get
            {
                return Path_;
            }
            set
            {
                Path_ = value;
            }
        }

        /// <summary>
        /// Write-only. The value is read only when DataToExport opens each checked container.
        /// </summary>
        public string Username
        {
            set 
            {
                username_ = value;
            }
        }

        public string Password
        {
            set
            {
                password_ = value;
            }
        }
#endregion

        #region Form layout and subclasses
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TreeView treeLocation;
        private System.Windows.Forms.ListView lstObjects;
        private System.Windows.Forms.Splitter splitter1;
        private System.Windows.Forms.Splitter splitter2;
        private System.Windows.Forms.Splitter splitter3;
        private System.Windows.Forms.ToolBar tlbrAction;
        private System.Windows.Forms.StatusBar statusBar1;
        private System.Windows.Forms.Splitter splitter4;
        private System.Windows.Forms.ListView lstPreview;

        /// <summary>
        /// Puts the container tree above the object-type list in a left panel, and the toolbar,
        /// preview list and status bar on the right. The order of the Controls.Add calls decides
        /// the docking order. Load is the only event wired here; the other handlers are attached in
        /// InitializeEvents.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Export));
            this.panel1 = new System.Windows.Forms.Panel();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.lstObjects = new System.Windows.Forms.ListView();
            this.treeLocation = new System.Windows.Forms.TreeView();
            this.splitter2 = new System.Windows.Forms.Splitter();
            this.tlbrAction = new System.Windows.Forms.ToolBar();
            this.splitter3 = new System.Windows.Forms.Splitter();
            this.statusBar1 = new System.Windows.Forms.StatusBar();
            this.splitter4 = new System.Windows.Forms.Splitter();
            this.lstPreview = new System.Windows.Forms.ListView();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.splitter1);
            this.panel1.Controls.Add(this.lstObjects);
            this.panel1.Controls.Add(this.treeLocation);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.Location = new System.Drawing.Point(2, 2);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(296, 569);
            this.panel1.TabIndex = 0;
            // 
            // splitter1
            // 
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitter1.Location = new System.Drawing.Point(0, 384);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(296, 3);
            this.splitter1.TabIndex = 3;
            this.splitter1.TabStop = false;
            // 
            // lstObjects
            // 
            this.lstObjects.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstObjects.Location = new System.Drawing.Point(0, 384);
            this.lstObjects.Name = "lstObjects";
            this.lstObjects.Size = new System.Drawing.Size(296, 185);
            this.lstObjects.TabIndex = 2;
            // 
            // treeLocation
            // 
            this.treeLocation.Dock = System.Windows.Forms.DockStyle.Top;
            this.treeLocation.ImageIndex = -1;
            this.treeLocation.Location = new System.Drawing.Point(0, 0);
            this.treeLocation.Name = "treeLocation";
            this.treeLocation.SelectedImageIndex = -1;
            this.treeLocation.Size = new System.Drawing.Size(296, 384);
            this.treeLocation.TabIndex = 0;
            // 
            // splitter2
            // 
            this.splitter2.Location = new System.Drawing.Point(298, 2);
            this.splitter2.Name = "splitter2";
            this.splitter2.Size = new System.Drawing.Size(3, 569);
            this.splitter2.TabIndex = 1;
            this.splitter2.TabStop = false;
            // 
            // tlbrAction
            // 
            this.tlbrAction.ButtonSize = new System.Drawing.Size(75, 25);
            this.tlbrAction.Cursor = System.Windows.Forms.Cursors.Hand;
            this.tlbrAction.DropDownArrows = true;
            this.tlbrAction.Location = new System.Drawing.Point(301, 2);
            this.tlbrAction.Name = "tlbrAction";
            this.tlbrAction.ShowToolTips = true;
            this.tlbrAction.Size = new System.Drawing.Size(617, 31);
            this.tlbrAction.TabIndex = 2;
            this.tlbrAction.TextAlign = System.Windows.Forms.ToolBarTextAlign.Right;
            this.tlbrAction.Wrappable = false;
            // 
            // splitter3
            // 
            this.splitter3.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitter3.Enabled = false;
            this.splitter3.Location = new System.Drawing.Point(301, 33);
            this.splitter3.Name = "splitter3";
            this.splitter3.Size = new System.Drawing.Size(617, 3);
            this.splitter3.TabIndex = 3;
            this.splitter3.TabStop = false;
            // 
            // statusBar1
            // 
            this.statusBar1.Location = new System.Drawing.Point(301, 549);
            this.statusBar1.Name = "statusBar1";
            this.statusBar1.Size = new System.Drawing.Size(617, 22);
            this.statusBar1.TabIndex = 5;
            // 
            // splitter4
            // 
            this.splitter4.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.splitter4.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.splitter4.Enabled = false;
            this.splitter4.Location = new System.Drawing.Point(301, 546);
            this.splitter4.Name = "splitter4";
            this.splitter4.Size = new System.Drawing.Size(617, 3);
            this.splitter4.TabIndex = 6;
            this.splitter4.TabStop = false;
            // 
            // lstPreview
            // 
            this.lstPreview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstPreview.Location = new System.Drawing.Point(301, 36);
            this.lstPreview.Name = "lstPreview";
            this.lstPreview.Size = new System.Drawing.Size(617, 510);
            this.lstPreview.TabIndex = 7;
            // 
            // Export
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(920, 573);
            this.Controls.Add(this.lstPreview);
            this.Controls.Add(this.splitter4);
            this.Controls.Add(this.statusBar1);
            this.Controls.Add(this.splitter3);
            this.Controls.Add(this.tlbrAction);
            this.Controls.Add(this.splitter2);
            this.Controls.Add(this.panel1);
            this.DockPadding.All = 2;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Export";
            this.Text = "Advanced Export";
            this.Load += new System.EventHandler(this.Export_Load);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Constructor which builds the initial visual form
        /// </summary>
        public Export()
        {
            this.InitializeComponent();
            if (username_ == "" || username_ == string.Empty)
                username_ = null;
            if (password_ == "" || password_ == string.Empty)
                password_ = null;
            // Binds use the current Windows identity unless Username and Password are set
            // before the form is shown.
            username_ = null;
            password_ = null;
        }
        
        #region Form construction
        /// <summary>
        /// Begins loading ui data
        /// </summary>
        private void Export_Load(object sender, System.EventArgs e)
        {
            // Order matters here. Events and toolbar come first, then the root entry. AddKids
            // fills the whole tree recursively before any node is selected, so FindTreeNode can
            // reach a path at any depth.
            statusBar1.Text = "Ready!";

            /*Initialize Events*/
            InitializeEvents();

            /*Initialize the toolbar and options controls */
            InitializeToolBar();

            //set focus
            this.Focus();
            
            //Get the directory tree
            DirectoryEntry de = new DirectoryEntry("", username_, password_, AuthenticationTypes.Secure);

            //set the containers treeview properties
            treeLocation.CheckBoxes = true;
            treeLocation.ImageList = TreeLocationImgList();

            //build the root node and its children
            TreeNode t = BuildRoot(de);
            // Index 1 of TreeLocationImgList is the dns icon, which marks the domain root.
            t.ImageIndex = 1;
            t.SelectedImageIndex = 1;
            treeLocation.Nodes.Add(t);
            AddKids(de, t);
            // When Path_ is set, the node is found by its tag. Otherwise TopNode is used, which
            // right after adding is the root.
            TreeNode tn;
            if (Path_ != null)
            {
                tn = this.FindTreeNode(this.treeLocation, Path_);            
            }
            else
                tn = this.treeLocation.TopNode;
            
            //ensure the correct node is checked and highlighted
            if (tn != null)
            {
                // Checking raises AfterCheck, which checks the whole subtree under this node. The
                // selected container and everything below it are therefore included by default.
                tn.Checked = true;
                treeLocation.SelectedNode = tn;
                treeLocation.Select();
                tn.Expand();
            }
 
            //Populate the object list
            PopulateObjectList();

            //Add columns to the preview listview
            lstPreview.View = View.Details;
            string xmlPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase) + "\\options.xml";
            // CodeBase is a file URI. After GetDirectoryName its prefix appears as "file:\" (Windows)
            // or "file:" (Mono), and that prefix is stripped to get a plain path.
            xmlPath = xmlPath.Replace("file:\\", "").Replace("file:", "");
            DataSet xmlDS = new DataSet();
            try
            {
                //read the xml into the dataset
                xmlDS.ReadXml(xmlPath);
            }
            catch (FileNotFoundException)
            {
                //XML not found
                MessageBox.Show(this, "Missing configuration file. Click Options and a new one will be created.", "Config Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Only the layout with two or more tables adds preview columns here, taken from
            // property_Text in the second table. The single-table layout that DataToExport also
            // accepts adds none at load.
            if (xmlDS.Tables.Count > 1)
            {
                foreach (DataRow dr in xmlDS.Tables[1].Rows)
                    lstPreview.Columns.Add(dr["property_Text"].ToString(), 150, HorizontalAlignment.Left);
            }            
        }


        /// <summary>
        /// Initializes events used on the form
        /// </summary>
        private void InitializeEvents()
        {
            // Handlers are attached at load, before the tree and object list are filled.
            // lstObjects_ItemCheck and txtFilter_TextChanged depend on each other through the
            // textTyped and mouseClicked flags.
            treeLocation.AfterCheck += new TreeViewEventHandler(this.treeLocation_AfterCheck);
            tlbrAction.Resize += new EventHandler(this.tlbrAction_Resize);
            this.Resize += new EventHandler(this.Export_Resize);
            this.Closing += new CancelEventHandler(this.Export_Closing);
            lstObjects.ItemCheck += new ItemCheckEventHandler(this.lstObjects_ItemCheck);
            txtFilter.TextChanged += new EventHandler(this.txtFilter_TextChanged);
        }

        /// <summary>
        /// Initializes toolbar buttons and other options
        /// that go with the toolbar
        /// </summary>
        private void InitializeToolBar()
        {

            /*Initialize toolbar events */
            tlbrAction.ButtonClick += new ToolBarButtonClickEventHandler(this.tlbrAction_ButtonClick);

            /*Initialize the toolbar and options controls */
            //load embedded icons
            Assembly asm = Assembly.GetExecutingAssembly();
            // Manifest resource names are the explib namespace plus the file name. A name that
            // does not match an embedded resource gives a null stream instead of an icon.
            Icon preview = new Icon(asm.GetManifestResourceStream("explib.preview.ico"), 32, 32);
            Icon export = new Icon(asm.GetManifestResourceStream("explib.export.ico"), 32, 32);
            Icon settings = new Icon(asm.GetManifestResourceStream("explib.settings.ico"), 32, 32);

            //set the imagehandler
            ImageList imageList = new ImageList();
            // The order of adding sets the ImageIndex values used below: 0 preview, 1 export, 2
            // settings.
            imageList.Images.Add(preview);
            imageList.Images.Add(export);
            imageList.Images.Add(settings);
            tlbrAction.ImageList = imageList;

            ToolBarButton tlbPrev = new ToolBarButton();
            tlbPrev.Text = "Preview";
            // tlbrAction_ButtonClick switches on these tags, not on the button text. The Options
            // button has the tag edit.
            tlbPrev.Tag = "preview";
            tlbPrev.ImageIndex = 0;
            tlbPrev.ToolTipText = "Preview Export";
            tlbrAction.Buttons.Add(tlbPrev);

            //spearator bar
            ToolBarButton tlbSep = new ToolBarButton();
            tlbSep.Style = ToolBarButtonStyle.Separator;
            tlbrAction.Buttons.Add(tlbSep);

            //export button
            ToolBarButton tlbExport = new ToolBarButton();
            tlbExport.Text = "Export";
            tlbExport.Tag = "export";
            tlbExport.ToolTipText = "Export";
            tlbExport.ImageIndex = 1;
            tlbrAction.Buttons.Add(tlbExport);
            //spearator bar
            tlbrAction.Buttons.Add(tlbSep);

            //options button
            ToolBarButton tlbOptions = new ToolBarButton();
            tlbOptions.Text = "Options";
            tlbOptions.Tag = "edit";
            tlbOptions.ToolTipText = "Configure Exporter";
            tlbOptions.ImageIndex = 2;
            tlbrAction.Buttons.Add(tlbOptions);

            //setup filter textbox
            txtFilter.Name = "txtFilter";
            txtFilter.Cursor = Cursors.Hand;
            txtFilter.Size = new System.Drawing.Size(255, 25);
            // The x of 425 places the box to the right of the buttons. With the designer toolbar
            // height of 31, the top is 31/2 - 10 = 5. tlbrAction_Resize moves the box once the
            // toolbar is wider than 700.
            txtFilter.Location = new Point(425, tlbrAction.Height / 2 - 10);
            tlbrAction.Controls.Add(txtFilter);//add it to the toolbar
        }

        /// <summary>
        /// Creates the list of objects which can be searched
        /// by the application
        /// </summary>
        private void PopulateObjectList()
        {
            //set the imagelist
            lstObjects.SmallImageList = TreeObjectsImgList();

            lstObjects.BeginUpdate();
            lstObjects.View = View.Details;
            lstObjects.Columns.Clear();
            lstObjects.Items.Clear();
            lstObjects.CheckBoxes = true;
            lstObjects.Columns.Add("Object Types", 200, HorizontalAlignment.Left);
            // Each row pairs the display text with a tag. For real types the tag is the
            // objectCategory value that lstObjects_ItemCheck writes into the filter. "all" and
            // "custom" are markers with their own handling.
            string[,] objects = {{"All Objects", "all"},
                                 {"Users", "user"},
                                 {"Groups", "group"},
                                 {"Computers","computer"},
                                 {"Organizational Units", "organizationalUnit"}, 
                                 {"Contacts", "contact"},
                                 {"Custom", "custom"}};
            for (int i = 0; i < objects.GetLength(0); i++)
            {
                ListViewItem lstItem = new ListViewItem();
                lstItem.Tag = objects[i, 1];
                lstItem.Text = objects[i, 0];
                // Image indexes follow the order in TreeObjectsImgList: 0 user, 1 group, 2
                // computer, 3 contact, 4 organizationalUnit, 5 dns (used for All Objects), 6
                // custom.
                switch (objects[i, 1])
                {
                    case "all":
                        lstItem.ImageIndex = 5;
                        break;
                    case "user":
                        lstItem.ImageIndex = 0;
                        break;
                    case "group":
                        lstItem.ImageIndex = 1;
                        break;
                    case "computer":
                        lstItem.ImageIndex = 2;
                        break;
                    case "contact":
                        lstItem.ImageIndex = 3;
                        break;
                    case "organizationalUnit":
                        lstItem.ImageIndex = 4;
                        break;
                    case "custom":
                        lstItem.ImageIndex = 6;
                        break;
                }
                lstObjects.Items.Add(lstItem);
            }
            lstObjects.EndUpdate();
        }
#endregion

        #region Location Tree Methods

        /// <summary>
        /// The tag gets the LDAP path form used later for binding and lookup. The text turns the
        /// distinguished name into a dotted name. For example, DC=sales,DC=example,DC=org becomes
        /// DC=sales.example.org after the first Replace, then sales.example.org after the second.
        /// </summary>
        public TreeNode BuildRoot(DirectoryEntry de)
        {
            //build the root node
            TreeNode root = new TreeNode();
            root.Tag = "LDAP://" + de.Properties["distinguishedName"].Value.ToString();
            root.Text = de.Properties["distinguishedName"].Value.ToString().Replace(",DC=", ".").Replace("DC=", "");
            return root;
        }

        /// <summary>
        /// Depth-first and eager: every matching child starts its own one-level search. Loading
        /// therefore runs one LDAP query per container in the tree, and every node exists before
        /// Export_Load selects anything.
        /// </summary>
        public void AddKids(DirectoryEntry de, TreeNode tn)
        {
            //build a list of children node of the nodes provided
            DirectorySearcher search = new DirectorySearcher();
            search.SearchRoot = de;
            // Each step wraps the previous expression in a new OR with one more objectClass term.
            // The result is nested rather than flat, but it matches the same set of classes.
            string filter = "(|(|(|(objectClass=container)(objectClass=organizationalUnit))(objectClass=builtinDomain))(objectClass=dnsZone))";
            filter = "(|" + filter + "(objectClass=dfsConfiguration))";
            filter = "(|" + filter + "(objectClass=nTFRSSettings))";
            filter = "(|" + filter + "(objectClass=fileLinkTracking))";
            filter = "(|" + filter + "(objectClass=domainPolicy))";
            filter = "(|" + filter + "(objectClass=rpcContainer))";
            filter = "(|" + filter + "(objectClass=linkTrackVolumeTable))";
            filter = "(|" + filter + "(objectClass=lostAndFound))";
            filter = "(|" + filter + "(objectClass=msDS-QuotaContainer))";
            search.Filter = filter;
            // OneLevel returns only direct children. The recursion below handles deeper levels, so
            // each node ends up under its own parent.
            search.SearchScope = SearchScope.OneLevel;
            SearchResultCollection results = search.FindAll();

            //create child nodes from the founds nodes
            foreach (SearchResult result in results)
            {
                DirectoryEntry nChild = result.GetDirectoryEntry();
        
                //add created node to parent
                TreeNode child = new TreeNode();
                // The child tag is the entry's own Path. DataToExport later binds to this same
                // string, and FindTreeNode compares against it.
                child.Tag = nChild.Path;
                child.Text = nChild.Properties["name"].Value.ToString();
                // SchemaClassName chooses the icon from TreeLocationImgList. Only containers
                // switch to the open-folder icon (4) when selected; the other classes keep one
                // image.
                switch (nChild.SchemaClassName)
                {
                    case "container":
                        child.ImageIndex = 0;
                        child.SelectedImageIndex = 4;
                        break;
                    case "organizationalUnit":
                        child.ImageIndex = 2;
                        child.SelectedImageIndex = 2;
                        break;
                    case "rpcContainer":
                        child.ImageIndex = 3;
                        child.SelectedImageIndex = 3;
                        break;
                    case "nTFRSSettings":
                        child.ImageIndex = 5;
                        child.SelectedImageIndex = 5;
                        break;
                    case "nTFRSReplicaSet":
                        child.ImageIndex = 6;
                        child.SelectedImageIndex = 6;
                        break;
                    default:
                        child.ImageIndex = 0;
                        child.SelectedImageIndex = 0;
                        break;
                }
                tn.Nodes.Add(child);
                
                //do supernodes
                AddKids(nChild, child);
            }
        }

        #endregion

        #region Event Methods

        /// <summary>
        /// Closing event occurs when the application is closing, when threads are running,
        /// this event starts the process to close all threads and cleanup the form for exit.
        /// </summary>
        private void Export_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // There are three outcomes. If a task is flagged and no dialog is open, the user is
            // asked to confirm, and Yes clears threadsRunning and closes. If a task is flagged and
            // a dialog is open, closing is always cancelled. Otherwise the form closes without
            // asking.
            if (threadsRunning && !dialogOpen)
            {
                DialogResult dr = MessageBox.Show("The exporter is still finishing a task, Are you sure you want to exit?", "Confirm Exit", MessageBoxButtons.YesNo);
                if (dr == DialogResult.Yes)
                {
                    threadsRunning = false;
                    return;
                }
                else
                    e.Cancel = true;
            }
            else if (threadsRunning && dialogOpen)
            {
                MessageBox.Show("Please close all open dialogs before exiting the application.", "Dialogs Open", MessageBoxButtons.OK, MessageBoxIcon.Error);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Resize event of the toolbar, moves the filter to account for the size of the form
        /// </summary>
        private void tlbrAction_Resize(object sender, EventArgs e)
        {
            // At 700 pixels or less the box stays where it is. Above that, it is pinned so its
            // right edge sits 21 pixels inside the toolbar (276 minus the 255 width). For example,
            // a width of 900 gives x = 624.
            if (tlbrAction.Size.Width > 700)
            {
                //set the location of the combobox
                txtFilter.Location = new Point(tlbrAction.Width - 276, tlbrAction.Height / 2 - 10);
            }
        }

        /// <summary>
        /// Export Resize event
        /// </summary>
        private void Export_Resize(object sender, EventArgs e)
        {
            lstPreview.Size = new System.Drawing.Size(this.Width - treeLocation.Width - splitter2.Width, this.Height - tlbrAction.Height);
            // Keeps the progress bar 230 pixels from the status bar's right edge. With the
            // 22-pixel status bar, its top is 22/2 - 6 = 5, which centres the 15-pixel bar.
            pg.Location = new System.Drawing.Point(statusBar1.Width - 230, statusBar1.Height / 2 - 6);
        }


        /// <summary>
        /// Treeview location check event, forces children nodes to check / uncheck if parent
        /// is checked / unchecked.
        /// </summary>
        private void treeLocation_AfterCheck(object sender, TreeViewEventArgs e)
        {
            // Setting a child's Checked raises AfterCheck for that child, so this handler recurses
            // through the whole subtree. Checking or unchecking any node therefore applies to
            // every descendant.
            treeLocation.BeginUpdate();
            foreach (TreeNode child in e.Node.Nodes)
                child.Checked = e.Node.Checked;
            treeLocation.EndUpdate();
        }

        private void txtFilter_TextChanged(object sender, EventArgs e)
        {
            // textTyped is true only when the change did not come from lstObjects_ItemCheck.
            // Typing then clears every type check and checks Custom while the box holds any text,
            // which marks the filter as written by hand.
            if (textTyped)
            {
                //uncheck all items
                foreach (ListViewItem lstItem in lstObjects.Items)
                {
                    // mouseClicked is lowered around each Checked assignment.
                    // lstObjects_ItemCheck, which fires for that assignment, then ignores it
                    // instead of overwriting the text being typed.
                    mouseClicked = false;
                    if (lstItem.Tag.ToString() == "custom" && txtFilter.Text.Length >= 1)
                        lstItem.Checked = true;
                    else
                        lstItem.Checked = false;
                    mouseClicked = true;
                }
            }
        }


        /// <summary>
        /// objectclass item check event sets the textbox value to match the selections made
        /// </summary>
        private void lstObjects_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // ItemCheck fires before the new state is applied, so e.CurrentValue and the item's
            // Checked property still show the old state. All the logic below relies on that.
            textTyped = false;
            if (mouseClicked)
            {
                bool allOver = false; //used to ensure an invalid format filter string is not created in the end
				
				//special check for all or none string
                switch (lstObjects.Items[e.Index].Tag.ToString())
                {
                    // If All Objects is being checked, the filter becomes one that matches every
                    // object category. If it is being unchecked, the filter is emptied. Either
                    // way, every other item is unchecked below.
                    case "all":
                        allOver = true;
                        if (e.CurrentValue.ToString().ToUpper() == "UNCHECKED")
                            txtFilter.Text = "(objectCategory=*)";
                        else
                            txtFilter.Text = "";
                        break;
                    // Custom empties the box so the user can type a filter. Every other item is
                    // unchecked below.
                    case "custom":
                        //set the filter to a starting character
                        allOver = true;
                        txtFilter.Text = "";
                        break;
                    default:
                        //normal sequence
                        mouseClicked = false;
                        foreach (ListViewItem lstItem in lstObjects.Items)
                        {
                            if (lstItem.Tag.ToString() == "custom" || lstItem.Tag.ToString() == "all")
                                lstItem.Checked = false;
                        }
                        mouseClicked = true;
                        break;
                }

                // Returning here skips building the filter. textTyped is restored first because
                // the return also skips the reset at the end.
                if (allOver)
                {
                    //uncheck all other items
                    mouseClicked = false;
                    foreach (ListViewItem lstItem in lstObjects.Items)
                        if (lstItem.Tag.ToString() != lstObjects.Items[e.Index].Tag.ToString())
                            lstItem.Checked = false;
                    mouseClicked = true;
                    textTyped = true;
                    return;//special case for selecting all
                }

                //all other cases:
                string filterString = string.Empty;//start filter string
                // Only the other checked items are counted. So the OR wrapper is added whenever at
                // least one other type stays checked, even when the clicked one is being removed
                // and a single term is left.
                int checkeditems = 0;//count number of items checked
                // Items are read with their old check state, so the clicked item is skipped here
                // and added below only when it is being checked.
                foreach (ListViewItem lstItem in lstObjects.Items)
                {
                    // Users map to a person-and-user conjunction instead of objectCategory=user.
                    // Every other tag goes in as its own objectCategory value.
                    if (lstItem.Checked && lstItem.Index != e.Index && lstItem.Tag.ToString() != "user")//add all but user
                    {
                        filterString += string.Format("(objectCategory={0})", lstItem.Tag.ToString());
                        checkeditems++;
                    }
                    else if (lstItem.Checked && lstItem.Index != e.Index && lstItem.Tag.ToString() == "user")
                    {
                        filterString += "(&(objectCategory=person)(objectClass=user))";
                        checkeditems++;
                    }
                }
                // The clicked item's old state was unchecked, which means it is being checked now,
                // so its term is appended here.
                if (!lstObjects.Items[e.Index].Checked && lstObjects.Items[e.Index].Tag.ToString() != "user")//if checkbox is being unchecked remove it from the string
                    filterString += string.Format("(objectCategory={0})", lstObjects.Items[e.Index].Tag.ToString());
                else if(!lstObjects.Items[e.Index].Checked && lstObjects.Items[e.Index].Tag.ToString() == "user")
                    filterString += "(&(objectCategory=person)(objectClass=user))";
				
                //wrap in an or clause if any items are checked
                if (checkeditems > 0)
                    filterString = "(|" + filterString + ")";

                //set the output
                textTyped = false;
                // For example, with Groups checked, clicking Users takes (objectCategory=group)
                // from the loop with a count of 1, then adds the user term, giving
                // (|(objectCategory=group)(&(objectCategory=person)(objectClass=user))). Clicking
                // Computers alone gives (objectCategory=computer) with no OR. Unchecking the only
                // checked type gives an empty filter.
                txtFilter.Text = "";
                txtFilter.Text = filterString;
                textTyped = false;
            }
            // Reset for the next edit, so any later text change counts as typing again.
            textTyped = true;
        }

        /// <summary>
        /// ToobarButton event occurs when a button is clicked, the buttons tag header is used to
        /// determine which button is click and must be taken action on
        /// </summary>
        private void tlbrAction_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
        {
            //first lets always make sure something is checked in the object list:
            int checkedObjects = 0;
            // Preview and Export require at least one checked type; Options (tag edit) opens even
            // with none. This count says nothing about whether any container is checked.
            foreach (ListViewItem lstItem in lstObjects.Items)
                if (lstItem.Checked) { checkedObjects++; }//if item checked, add one to the checkedObjects variable
            if (checkedObjects == 0 && e.Button.Tag.ToString() != "edit")
            {
                //show message and return;
                MessageBox.Show(this, "No objects are selected to export, please select an object(s) for the list and try again.", "Make a Selection", MessageBoxButtons.OK, MessageBoxIcon.None);
                return;
            }

            //select which button action to take
            if (e.Button.Tag.ToString() == "preview")
            {
                // The progress bar is placed on the status bar each time the button is clicked.
                // Its range is set later by DataToExport.
                pg.Size = new System.Drawing.Size(200, 15);
                pg.Location = new System.Drawing.Point(statusBar1.Width - 230, statusBar1.Height / 2 - 6);
                statusBar1.Controls.Add(pg);
                // Captures the filter before the preview runs. DataToExport still reads
                // txtFilter.Text itself.
                currentFilterString = txtFilter.Text;
                // Preview and export run on the UI thread, which owns the form they fill.
                PreviewExport();
                return;
            }
            else if (e.Button.Tag.ToString() == "export")
            {
                pg.Size = new System.Drawing.Size(200, 15);
                pg.Location = new System.Drawing.Point(statusBar1.Width - 230, statusBar1.Height / 2 - 6);
                statusBar1.Controls.Add(pg);
                ExportToFile();
                return;
            }
            else if (e.Button.Tag.ToString() == "edit")
            {
                // dialogOpen stays true while the modal Options dialog runs. Export_Closing then
                // refuses to close while a task is flagged.
                dialogOpen = true;
                editColumns nColumns = new editColumns();
                nColumns.MinimizeBox = false;
                nColumns.MaximizeBox = false;
                nColumns.FormBorderStyle = FormBorderStyle.FixedDialog;
                DialogResult dr = nColumns.ShowDialog();
                // On OK the preview list is emptied and rebuilt with one 150-pixel column per
                // string in the dialog's Columns list. An empty list leaves it with no columns,
                // and Cancel leaves it unchanged.
                if (dr == DialogResult.OK)
                {
                    lstPreview.BeginUpdate();
                    lstPreview.Clear();
                    lstPreview.Columns.Clear();
                    if (nColumns.Columns.Count != 0)
                    {
                        ArrayList columns = nColumns.Columns;
                        foreach (string str in columns)
                            lstPreview.Columns.Add(str, 150, HorizontalAlignment.Left);
                    }
                    lstPreview.EndUpdate();
                }
                dialogOpen = false;
                return;
            }
        }
#endregion

        #region Misc Methods

        /// <summary>
        /// Written by both search methods and kept between calls. FindTreeNode returns whatever it
        /// holds when the walk ends.
        /// </summary>
        private TreeNode foundNode;
        /// <summary>
        /// Searches the treeview for the node containing the tag provided
        /// </summary>
        public TreeNode FindTreeNode(TreeView tv, string Tag)
        {

            // Tags are compared with string equality, which is exact and case-sensitive, so Path
            // must match the node tag form. Roots are compared directly, and their subtrees are
            // passed to searchTree.
            foreach (TreeNode node in tv.Nodes)
            {
                if (node.Tag.ToString() == Tag)
                    foundNode = node;
                else
                    this.searchTree(node, Tag);
            }
            return foundNode;
        }
        private void searchTree(TreeNode tn, string Tag)
        {
            // Depth-first. The return ends only the current level, so a later match elsewhere in
            // the walk overwrites foundNode, and the last match in walk order wins.
            foreach (TreeNode node in tn.Nodes)
            {
                if (node.Tag.ToString() == Tag)
                {
                    foundNode = node;
                    return;
                }
                else
                    this.searchTree(node, Tag);
            }
        }

        /// <summary>
        /// Returns a list of all nodes which have been checked in the Location Tree View
        /// </summary>
        private System.Collections.ArrayList ReturnCheckedNodes()
        {
            //clear the arraylist of saved nodes before processing
            checkednodes_.Clear();

            //begin checking node and child nodes for updates
            foreach (TreeNode tn in treeLocation.Nodes)
            {
                // Every checked node is collected in pre-order, whether or not its parent is
                // checked. Because DataToExport searches each one only one level deep, a checked
                // parent and a checked child do not return the same objects twice.
                if(tn.Checked)
                    checkednodes_.Add(tn.Tag.ToString());
                this.GetAllNodes(tn);
            }
            return checkednodes_;
        }

        /// <summary>
        /// Recursive helper that appends to the shared checkednodes_ list. It relies on
        /// ReturnCheckedNodes clearing that list first.
        /// </summary>
        private void GetAllNodes(TreeNode tn)
        {
            foreach (TreeNode t in tn.Nodes)
            {
                if (t.Checked)
                    checkednodes_.Add(t.Tag.ToString());
                GetAllNodes(t);
            }
        }

        /// <summary>
        /// This function is used when clicking preview, it retrieves the needed data for the export based
        /// on user specified selections and puts them in a listview for viewing
        /// </summary>
        private void PreviewExport()
        {
            // Runs on the calling thread. After DataToExport fills returnDataSet, each row becomes
            // a list item, with the first column's value as Text and the rest as subitems in
            // column order. The columns come from the table and replace any set from options.xml
            // or the Options dialog.
            if (threadsRunning)
            {
                MessageBox.Show(this, "Another process is already running, please wait until that process is complete", "Operation Canceled");
                return;
            }

            // When DataToExport fails, it has already shown its own message, and the preview list
            // is left as it was.
            bool bData = DataToExport();
            threadsRunning = true;

            if (bData)
            {
                statusBar1.Text = "Displaying Object Data";
                lstPreview.Columns.Clear();
                lstPreview.Items.Clear();
                foreach (DataColumn dc in returnDataSet.Tables[0].Columns)
                    lstPreview.Columns.Add(dc.ColumnName, 150, HorizontalAlignment.Left);
                foreach (DataRow dr in returnDataSet.Tables[0].Rows)
                {
                    ListViewItem dritem = new ListViewItem();
                    // j only marks the first column, whose value must go into Text rather than
                    // SubItems.
                    int j = 0;
                    foreach (DataColumn dc in returnDataSet.Tables[0].Columns)
                    {
                        if (j == 0)
                        {
                            dritem.Text = dr[dc.ColumnName].ToString();
                            j++;
                        }
                        else
                        {
                            dritem.SubItems.Add(dr[dc.ColumnName].ToString());
                                                    }
                    }
                    lstPreview.Items.Add(dritem);
                }
            }

            threadsRunning = false;
            // Sleep blocks the UI thread for half a second before the progress bar and status text
            // are reset.
            System.Threading.Thread.Sleep(500);
            pg.Value = 0;
            statusBar1.Text = "Ready!";
        }

        private void ExportToFile()
        {
            if (threadsRunning)
            {
                MessageBox.Show(this, "Another process is already running, please wait until that process is complete", "Operation Canceled");
                return;
            }
            if (dialogOpen)
            {
                MessageBox.Show(this, "Please close all open dialogs before previewing your export.", "Dialogs Open", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // The save dialog comes first, and DataToExport runs only on OK, so cancelling never
            // queries the directory.
            threadsRunning = true;
            statusBar1.Text = "Writing File";
            SaveFileDialog sfd = new SaveFileDialog();
            // The FilterIndex chosen in the dialog later picks the separator: 1 writes commas, 2
            // writes tabs.
            sfd.Filter = "Comma Seperated (*.csv)|*.csv|Tab Delimited (*.txt)|*.txt";
            sfd.FilterIndex = 1;
            dialogOpen = true;
            DialogResult dr = sfd.ShowDialog(this);
            if (dr == DialogResult.OK)
            {
                dialogOpen = false;

                bool bData = this.DataToExport();
                if (bData)
                {
                    if (returnDataSet == null)
                        return;
                    System.IO.StreamWriter ExportFile;
                    try
                    {
                        // OpenFile opens the chosen file through the dialog. If it throws, a
                        // message is shown and the export stops.
                        ExportFile = new System.IO.StreamWriter(sfd.OpenFile());
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("Unable to Create file.");
                        return;
                    }
                    string line = string.Empty;

                    // Each DataRow becomes one line in table column order. Column names are not
                    // written.
                    foreach (DataRow dr3 in returnDataSet.Tables[0].Rows)
                    {
                        int i = 0;
                        foreach (DataColumn dc3 in returnDataSet.Tables[0].Columns)
                        {
                            try
                            {
                                // i is 1-based. For example, a value such as a "b", c is written
                                // as "a ""b"", c", following the quoting rule below.
                                i++;
                                // Values containing a comma or a quote are quoted, with embedded
                                // quotes doubled, in both file types.
                                if (dr3[dc3.ColumnName].ToString().IndexOfAny(",\"".ToCharArray()) >= 0)
                                    ExportFile.Write("\"" + dr3[dc3.ColumnName].ToString().Replace("\"", "\"\"") + "\"");
                                else
                                    ExportFile.Write(dr3[dc3.ColumnName].ToString());
                                // The separator goes after every column except the last, so three
                                // columns give a,b,c with no trailing separator.
                                if (i < returnDataSet.Tables[0].Columns.Count)
                                {
                                    if (sfd.FilterIndex == 1)
                                    {
                                        ExportFile.Write(",");
                                    }
                                    else if (sfd.FilterIndex == 2)
                                    {
                                        ExportFile.Write("\t");
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // Any write failure closes the file, clears both flags and stops.
                                // Rows already written stay in the file.
                                MessageBox.Show(this, "Error writing line to the selected file.", "Line Skipped", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                ExportFile.Close();
                                dialogOpen = false;
                                threadsRunning = false;
                                return;
                            }
                        }
                        ExportFile.WriteLine();
                    }
                    try
                    {
                        ExportFile.Close();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(this, "Error Finalizing file.\n" + ex.Message, "Error Closing File", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    }
                }
                else
                {
                    // DataToExport returned false and has shown its own message, so only the
                    // progress bar, status text and flags are reset here.
                    pg.Value = 0;
                    statusBar1.Text = "Ready!";
                    dialogOpen = false;
                    threadsRunning = false;
                    return;
                }
            }
            else
            {
                // A cancelled save discards earlier data and frees the form for the next task.
                returnDataSet = new DataSet();
                dialogOpen = false;
                threadsRunning = false;
                return;
            }
            // Reached only after every row is written. "Export Complete" is replaced by "Ready!"
            // straight away, so the message box is what reports completion.
            dialogOpen = false;
            threadsRunning = false;
            statusBar1.Text = "Export Complete";
            pg.Value = 0;
            statusBar1.Text = "Ready!";
            MessageBox.Show(this, "Export Complete", "Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// DataToExport gathers the correct data which the user has specified for export
        /// into a dataset and returns a bool if it is successful
        /// </summary>
        private bool DataToExport()
        {
            // Reads txtFilter and the tree and writes to the status bar and progress bar directly.
            threadsRunning = true;
            // Returns true only after every checked container was opened and searched and every
            // result row was built. Any failure shows a message, resets the flags and returns
            // false, leaving returnDataSet as the empty DataSet created at the start.
            bool returnValue = false;//false default
            returnDataSet = new DataSet();
            DataTable dtsource = new DataTable();

            statusBar1.Text = "Reading Configuration";

            //read the xml file and create a new datatable containing its headers for the dataset
            string xmlPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase) + "\\options.xml";
            xmlPath = xmlPath.Replace("file:\\", "").Replace("file:", "");
            DataSet xmlDS = new DataSet();
            try
            {
                //read the xml into the dataset
                xmlDS.ReadXml(xmlPath);
            }
            catch (FileNotFoundException)
            {
                //XML not found
                MessageBox.Show(this, "Missing configuration file. Click Options and a new one will be created.", "Config Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                threadsRunning = false;
                dialogOpen = false;
                statusBar1.Text = "Ready!";
                return returnValue;
            }

            // Two options.xml layouts are accepted. One has two or more tables, with attribute
            // names under property_Text in the second table. The other is a single table whose
            // first column is named property. Each name becomes a string column of dtsource, and a
            // repeated name makes Columns.Add throw.
            if (xmlDS.Tables.Count > 1)
            {
                foreach (DataRow dr in xmlDS.Tables[1].Rows)
                    dtsource.Columns.Add(dr["property_Text"].ToString());
            }
            else if (xmlDS.Tables.Count == 1 && xmlDS.Tables[0].Columns[0].ColumnName == "property")
            {
                foreach (DataRow dr in xmlDS.Tables[0].Rows)
                    dtsource.Columns.Add(dr["property"].ToString());
            }
            else
            {
                MessageBox.Show(this, "There are no attributes selected in options, select at least one attribute.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                threadsRunning = false;
                dialogOpen = false;
                statusBar1.Text = "Ready!";
                return returnValue;
            }

            //get the paths of checked nodes
            ArrayList alparent;
            try
            {
                alparent = ReturnCheckedNodes(); //returns a list of checked trees
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Failed to retrieve checked Location values.\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                dialogOpen = false;
                threadsRunning = false;
                return returnValue;
            }

            statusBar1.Text = "Retrieving Object Data";
            pg.Minimum = 0;
            // Progress counts containers, not objects. For example, three checked nodes give a
            // maximum of 3, with one step per node taken before its search.
            pg.Maximum = alparent.Count;
            foreach (string sparent in alparent)
            {
                pg.Increment(1);

                //bind to the current checked node
                DirectoryEntry de;
                try
                {
                    // Each checked tag is opened with username_ and password_. An exception while
                    // opening or searching ends the whole run, not just this container.
                    de = new DirectoryEntry(sparent, username_, password_, AuthenticationTypes.Secure);//use the selected authentication mechanism
                }
                catch
                {
                    MessageBox.Show(this, "Cannot bind to the directory", "Domain Unavailable", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    dialogOpen = false;
                    threadsRunning = false;
                    return returnValue;
                }

                //create and conduct the search
                DirectorySearcher ds = new DirectorySearcher();
                ds.SearchRoot = de;
                // The text box content is used unchanged, whether it was built from the type list
                // or typed under Custom.
                ds.Filter = txtFilter.Text;
                // Only the direct children of each checked container are returned. Deeper objects
                // are reached only through checked descendant nodes.
                ds.SearchScope = SearchScope.OneLevel;
                SearchResultCollection src;
                try
                {
                    src = ds.FindAll();
                }
                catch
                {
                    MessageBox.Show(this, "Cannot Search Directory, check your filter string and try again.", "Invalid Filter String", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    dialogOpen = false;
                    threadsRunning = false;
                    return returnValue;
                }

                //start looping one by one:
                foreach (SearchResult sr in src)
                {
                    //start by binding the current resultset to a new directory entry
                    DirectoryEntry returnentry;
                    try
                    {
                        returnentry = sr.GetDirectoryEntry();

                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(this, "Failed while trying to retrieve object from the directory server.\n" + ex.Message, "Directory Failure", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        dialogOpen = false;
                        threadsRunning = false;
                        return returnValue;
                    }
                    
                    //go ahead and build a datatable row
                    DataRow drsource = dtsource.NewRow();
                    //create a loop for the attribute selections given:

                    if (xmlDS.Tables.Count > 1)
                    {
                        foreach (DataRow dr in xmlDS.Tables[1].Rows)
                        {
                            // Each configured attribute name is looked up on the entry.
                            // ReturnCorrectValue, which also chooses its conversion by that name,
                            // formats the value.
                            if (returnentry.Properties[dr["property_Text"].ToString()].Value != null)
                            {
                                string value = string.Empty;
                                object attribValue = returnentry.Properties[dr["property_Text"].ToString()].Value;
                                value = ReturnCorrectValue(attribValue, dr["property_Text"].ToString());
                                
                                drsource[dr["property_Text"].ToString()] = value;
                            }
                        }
                    }
                    else
                    {
                        foreach (DataRow dr in xmlDS.Tables[0].Rows)
                        {
                            if (returnentry.Properties[dr["property"].ToString()].Value != null)
                            {
                                string value = string.Empty;
                                object attribValue = returnentry.Properties[dr["property"].ToString()].Value;
                                value = ReturnCorrectValue(attribValue, dr["property"].ToString());

                                drsource[dr["property"].ToString()] = value;
                            }
                        }
                    }

                    // Each result entry is disposed once its row is built. The searcher and the
                    // container entry are disposed after their path is finished.
                    returnentry.Dispose();
                    dtsource.Rows.Add(drsource);//add the data row to the datatable

                }
                ds.Dispose();
                de.Dispose();
            }

            //finally add table 1 to the dsource
            returnDataSet.Tables.Add(dtsource);

            //end of retrieval, signal the threads that we're done and to resurface
            statusBar1.Text = "Finished Retrieving Object Data";
            // returnDataSet gains its single table only on this success path.
            threadsRunning = false;
            returnValue = true;
            return returnValue;
        }

        /// <summary>
        /// Takes the type of the value used to return the correct value
        /// </summary>
        private string ReturnCorrectValue(Object objValue, string valueType)
        {
            // Formats a directory value according to the attribute name. Large-integer times are
            // decoded, dates and integers go through ToString, objectClass values are joined, and
            // any other attribute must already be a string. A failed cast in the default case
            // shows the exception message and returns an empty string.
            string value = string.Empty;
            switch (valueType)
            {
                case "objectGuid":
                    // Guid(byte[]) needs exactly 16 bytes and reads the first three fields as
                    // little-endian, which gives the usual text form of objectGuid.
                    value = new System.Guid((byte[])objValue).ToString();
                    break;
                case "accountExpires":
                    ActiveDs.IADsLargeInteger ExpirationDate = (ActiveDs.IADsLargeInteger)objValue;


                    // A LowPart of -1 or 0 is reported as Never without checking HighPart.
                    if (ExpirationDate.LowPart == -1 || ExpirationDate.LowPart == 0)
                        value = "Never";
                    else
                    {
                        // The uint cast on LowPart stops sign extension. For example, HighPart 1
                        // and LowPart -2 give 4294967294 + 4294967296 = 8589934590. FromFileTime
                        // reads that as 100-nanosecond ticks from the file-time epoch in UTC and
                        // returns local time.
                        long date = ((uint)ExpirationDate.LowPart) + ((long)ExpirationDate.HighPart << 32);

                        DateTime expires = DateTime.FromFileTime(date);
                        value = expires.ToString();
                    }
                    
                    break;
                case "pwdLastSet":
                    ActiveDs.IADsLargeInteger PasswordLastSet = (ActiveDs.IADsLargeInteger)objValue;
                    
                    // Combines the parts the same way as accountExpires, but with no Never check,
                    // so a zero value converts to the file-time epoch in local time.
                    long setDate = ((uint)PasswordLastSet.LowPart) + ((long)PasswordLastSet.HighPart << 32);

                    DateTime pwdSet = DateTime.FromFileTime(setDate);
                    value = pwdSet.ToString();
                    break;
                case "whenChanged":
                    DateTime whenChanged = (DateTime)objValue;

                    value = whenChanged.ToString();
                    break;
                case "whenCreated":
                    DateTime whenCreated = (DateTime)objValue;

                    value = whenCreated.ToString();
                    break;
                case "objectClass":
                    // Each element is cast to string and followed by a semicolon. For example, top
                    // and person give top;person;.
                    object[] objectClassValues = (object[])objValue;
                    foreach (object o in objectClassValues)
                    {
                        value = value + (string)o + ";";
                    }
                    break;
                case "primaryGroupID":
                    // primaryGroupID and countryCode are unboxed as int, so the stored value must
                    // be exactly an Int32.
                    int primaryGroupID = (int)objValue;
                    value = primaryGroupID.ToString();
                    break;
                case "countryCode":
                    int countryCode = (int)objValue;
                    value = countryCode.ToString();
                    break;
                default:
                    try
                    {
                        // The cast throws InvalidCastException for any value that is not a string,
                        // such as the object array of a multi-valued attribute. The message is
                        // shown and the empty string is returned.
                        value = (string)objValue;
                    }
                    catch (Exception e) { MessageBox.Show(e.Message); }
                    break;
            }
            
            return value;

        }

        private ImageList TreeLocationImgList() 
        {
            // The order sets the image indexes for tree nodes: 0 container, 1 dns for the domain
            // root, 2 organizationalUnit, 3 rpcContainer, 4 open folder for a selected container,
            // 5 nTFRSSettings, 6 nTFRSReplicaSet.
            ImageList treeImg = new ImageList();
            Assembly asm = Assembly.GetExecutingAssembly();
            treeImg.Images.Add(new Icon(asm.GetManifestResourceStream("explib.container.ico")));
            treeImg.Images.Add(new Icon(asm.GetManifestResourceStream("explib.dns.ico")));
            treeImg.Images.Add(new Icon(asm.GetManifestResourceStream("explib.organizationalUnit.ico")));
            treeImg.Images.Add(new Icon(asm.GetManifestResourceStream("explib.rpcContainer.ico")));
            treeImg.Images.Add(new Icon(asm.GetManifestResourceStream("explib.openfld.ico"))); 
            treeImg.Images.Add(new Icon(asm.GetManifestResourceStream("explib.nTFRSSettings.ico")));
            treeImg.Images.Add(new Icon(asm.GetManifestResourceStream("explib.nTFRSReplicaSet.ico")));
            return treeImg;
        }

        private ImageList TreeObjectsImgList()
        {
            // The order gives the indexes PopulateObjectList uses: 0 user, 1 group, 2 computer, 3
            // contact, 4 organizationalUnit, 5 dns for All Objects, 6 custom.
            ImageList treeImg = new ImageList();
            Assembly asm = Assembly.GetExecutingAssembly();
            treeImg.Images.Add(new Icon(asm.GetManifestResourceStream("explib.user.ico")));
            treeImg.Images.Add(new Icon(asm.GetManifestResourceStream("explib.group.ico")));
            treeImg.Images.Add(new Icon(asm.GetManifestResourceStream("explib.computer.ico")));
            treeImg.Images.Add(new Icon(asm.GetManifestResourceStream("explib.contact.ico")));
            treeImg.Images.Add(new Icon(asm.GetManifestResourceStream("explib.organizationalUnit.ico")));
            treeImg.Images.Add(new Icon(asm.GetManifestResourceStream("explib.dns.ico")));
            treeImg.Images.Add(new Icon(asm.GetManifestResourceStream("explib.custom.ico")));
            return treeImg;
        }

        
#endregion
    }
    
}
