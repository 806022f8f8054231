/*
 * Lists the direct children of an Active Directory container in a three-column list (name, class,
 * description) and lets the user browse, sort and drag them. BuildList runs a one-level directory
 * search under the given entry, picks an icon per object and writes a name-and-count line to the
 * status bar. The container's path is kept in the list's Tag, so the parameterless BuildList can
 * reload it, and each row's Tag holds that child's path for double-click browsing and drag checks.
 * Path_ and advView are shared state: they are set through properties or ToggleAdvancedView, and
 * they are read on Load and when the view is toggled.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.ComponentModel;
using System.DirectoryServices;
using TelraLin.ImgLib;

namespace TelraLin.Views
{
    public delegate void AfterSelectHandler(object sender, System.EventArgs e);

    /// <summary>
    /// Sorts ListViewItems by the text of one sub-item column, ascending for "asc" and descending
    /// for "desc" (y and x are swapped). Any other order value, including the null left by the
    /// parameterless constructor, makes every pair compare equal.
    /// </summary>
    public class ListViewItemComparer : IComparer
    {
        private int col;
        private string ord;
        public ListViewItemComparer()
        {
                col = 0;
        }
        public ListViewItemComparer(int column, string order)
        {
                col = column;
                ord = order;
        }

        /// <summary>
        /// An exception, for example when a row has fewer sub-items than col requires, yields 0, so
        /// that pair is treated as equal and the sort is not aborted.
        /// </summary>
        public int Compare(object x, object y)
        {
                int returnVal = 0;

                try
                {
                        if(ord == "asc")
                                returnVal = String.Compare(((ListViewItem)x).SubItems[col].Text,((ListViewItem)y).SubItems[col].Text);
                        else if(ord == "desc")
                                returnVal = String.Compare(((ListViewItem)y).SubItems[col].Text,((ListViewItem)x).SubItems[col].Text);
                }
                catch(Exception)
                {
                        return 0;
                }

                return returnVal;
        }
    }

    /// <summary>
    /// Provides the ability to manage Active Directory Items, it also sits on datasource for
    /// user, group and computer manager
    /// </summary>
    public class DomainListView : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.StatusBar DomainListStatus;
        private System.Windows.Forms.ListView LstDomain;
        /// <summary>
        /// Backing delegate for the AfterSelect event; the explicit add and remove accessors
        /// combine handlers into it.
        /// </summary>
        private AfterSelectHandler afterSelect;
        StatusBarPanel statListPanel = new StatusBarPanel();
        /// <summary>
        /// Shared by all columns, so each header click flips the direction, whichever column was
        /// clicked before.
        /// </summary>
        private string sortorder = "asc";
        /// <summary>
        /// Root entry reloaded on Load and by ToggleAdvancedView; drilling down by double-click
        /// does not change it.
        /// </summary>
        DirectoryEntry Path_ = null;
        bool advView = false;
        TreeView treeAD;

        public event AfterSelectHandler AfterSelect
        {
            add
            {
                afterSelect += value;
            }

            remove
            {
                afterSelect -= value;
            }
        }

        protected virtual void OnAfterSelect ( System.EventArgs e )
        {
            if (afterSelect != null)
            {
                afterSelect(this, e);
            }
        }

        /// <summary>
        /// Path property, sets the current Directory Entry to load into the Listview
        /// </summary>
        public DirectoryEntry Path
        {
            // Only stores the entry; the list is filled on Load or by a later ChangePath or
            // ToggleAdvancedView.
            set { this.Path_ = value; }
        }

        /// <summary>
        /// Adavnced or normal view.
        /// </summary>
        public bool AdvancedView
        {
            set { this.advView = value; }
        }
        /// <summary>
        /// The context menu to set on the ListView
        /// </summary>
        public ContextMenu ListContext
        {
            set { this.LstDomain.ContextMenu = value; }
        }

        /// <summary>
        /// The assocated TreeView Object
        /// </summary>
        public TreeView TreeAd
        {
            set { this.treeAD = value; }
        }

        /// <summary>
        /// Return the current ListView object, i.e. for drag and drop operations
        /// </summary>
        public ListView LView
        {
            get { return this.LstDomain; }
        }

        private System.ComponentModel.Container components = null;

        public DomainListView()
        {
                /// Required to designer support
                InitializeComponent();

                // The single status panel starts at the status bar's full width; the Resize
                // handler keeps it in step.
                statListPanel.Width = DomainListStatus.Width;
                DomainListStatus.Panels.Add(statListPanel);
                DomainListStatus.ShowPanels = true;

                LstDomain.AllowDrop = false;

                // Create and initialize the columns.
                LstDomain.View = System.Windows.Forms.View.Details;
                LstDomain.Columns.Add("Name", 140, HorizontalAlignment.Left);
                LstDomain.Columns.Add("Type", 140, HorizontalAlignment.Left);
                LstDomain.Columns.Add("Description", 250, HorizontalAlignment.Left);

                this.Load += new System.EventHandler(this.DomainListView_Load);
                this.Resize += new System.EventHandler(this.DomainListView_Resize);
                this.LstDomain.ColumnClick += new ColumnClickEventHandler(LstDomain_ColumnClick);
                this.LstDomain.DoubleClick += new EventHandler(LstDomain_DoubleClick);
                this.LstDomain.MouseUp += new MouseEventHandler(LstDomain_MouseUp);
                this.LstDomain.ItemDrag += new ItemDragEventHandler(LstDomain_ItemDrag);
                this.LstDomain.DragOver += new DragEventHandler(LstDomain_DragOver);                
        }

        /// <summary>
        /// Raises AfterSelect on every mouse-up over the list, for any button, whether or not the
        /// selection changed.
        /// </summary>
        private void LstDomain_MouseUp(object sender, MouseEventArgs e)
        {            
            OnAfterSelect(new EventArgs());            
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.DomainListStatus = new System.Windows.Forms.StatusBar();
            this.LstDomain = new System.Windows.Forms.ListView();
            this.SuspendLayout();
            // 
            // DomainListStatus
            // 
            this.DomainListStatus.Dock = System.Windows.Forms.DockStyle.Top;
            this.DomainListStatus.Location = new System.Drawing.Point(0, 0);
            this.DomainListStatus.Name = "DomainListStatus";
            this.DomainListStatus.Size = new System.Drawing.Size(520, 22);
            this.DomainListStatus.SizingGrip = false;
            this.DomainListStatus.TabIndex = 0;
            // 
            // LstDomain
            // 
            this.LstDomain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LstDomain.Location = new System.Drawing.Point(0, 22);
            this.LstDomain.Name = "LstDomain";
            this.LstDomain.Size = new System.Drawing.Size(520, 474);
            this.LstDomain.TabIndex = 1;
            // 
            // DomainListView
            // 
            this.Controls.Add(this.LstDomain);
            this.Controls.Add(this.DomainListStatus);
            this.Name = "TelraLin";
            this.Size = new System.Drawing.Size(520, 496);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Releases resources
        /// </summary>
        protected override void Dispose(bool disposing)
        {
                if(disposing && components != null)
                {
                        components.Dispose();
                }
                base.Dispose(disposing);
        }

        /// <summary>
        /// Changes the root path
        /// </summary>
        /// <param name="NewPath"></param>
        public void ChangePath(DirectoryEntry NewPath)
        {
            // Unlike the Path setter, this also reloads the list at once, so later advanced-view
            // toggles reload this entry.
            this.Path_ = NewPath;
            BuildList(this.Path_);
        }

        /// <summary>
        /// Build the listview with the directory tree
        /// </summary>
        /// <param name="DirectoryTree"></param>
        public void BuildList(DirectoryEntry DirectoryTree)
        {
            LstDomain.SmallImageList = ImageLibrary.frmMainImages();
            LstDomain.LargeImageList = ImageLibrary.frmMainImages();
            LstDomain.BeginUpdate();
            LstDomain.Items.Clear();
            // Remembers the shown container's path so the parameterless BuildList can rebuild the
            // same list.
            LstDomain.Tag = DirectoryTree.Path;

            /**
            * Get the child items based using the directory searcher
            **/
            DirectorySearcher ds = new DirectorySearcher();
            ds.SearchRoot = DirectoryTree;
            // Caps the number of returned children at 99999.
            ds.SizeLimit = 99999;
            string filter = "(objectclass=*)";
            if(advView == false)
            {
                    // In the normal view the filter becomes
                    // "(&(objectclass=*)(!(showInAdvancedViewOnly=TRUE)))", which hides objects
                    // marked as advanced-only.
                    filter = "(&" + filter + "(!(showInAdvancedViewOnly=TRUE)))";
            }
            ds.Filter = filter;
            // OneLevel returns only the immediate children of SearchRoot, not the search root
            // itself and not deeper descendants.
            ds.SearchScope = System.DirectoryServices.SearchScope.OneLevel;        

            SearchResultCollection results = ds.FindAll();
            foreach (SearchResult sr in results)
            {
                // Any failure while building a row, such as a child without a name value, drops
                // that row silently, but the row is still counted in results.Count for the status
                // text.
                DirectoryEntry child = sr.GetDirectoryEntry();
                try
                {
                    ListViewItem item = new ListViewItem();

                    item.Tag = child.Path;
                    item.Text = child.Properties["name"].Value.ToString();
                    if (child.SchemaClassName.Equals("user")
                    || child.SchemaClassName.Equals("inetOrgPerson"))
                    {
                        // userAccountControl is read as a flag set; bit 0x0002 is the
                        // account-disabled flag, so disabled users get the "usrdis" icon. For
                        // example, a value of 514 (512 + 2) is shown as disabled, and 512 is not.
                        int userAccountControl = (int)child.Properties["userAccountControl"].Value;
                        if ((userAccountControl & 0x0002) != 0)
                        {
                            item.ImageIndex = ImageLibrary.ImageIndex("usrdis", ImageLibrary.frmMainImages());
                        }
                        else
                        {
                            item.ImageIndex = ImageLibrary.ImageIndex(child.SchemaClassName,ImageLibrary.frmMainImages());
                        }
                    }
                    else if (child.SchemaClassName == "computer")
                    {
                        // Computer accounts use the same disabled bit, but they get the
                        // "disablecomp" icon.
                        int userAccountControl = (int)child.Properties["userAccountControl"].Value;
                        if ((userAccountControl & 0x0002) != 0)
                        {
                            item.ImageIndex = ImageLibrary.ImageIndex("disablecomp", ImageLibrary.frmMainImages());
                        }
                        else
                        {
                            item.ImageIndex = ImageLibrary.ImageIndex(child.SchemaClassName, ImageLibrary.frmMainImages());
                        }
                    }
                    else
                    {
                        item.ImageIndex = ImageLibrary.ImageIndex(child.SchemaClassName, ImageLibrary.frmMainImages());
                    }
                    if (child.SchemaClassName != null)
                    {
                        item.SubItems.Add(child.SchemaClassName);
                    }
                    else
                    {
                        item.SubItems.Add("");
                    }
                    // A missing description becomes an empty sub-item, so every row has exactly
                    // three columns for the comparer.
                    if (child.Properties["description"].Value != null)
                    {
                        item.SubItems.Add(child.Properties["description"].Value.ToString());
                    }
                    else
                    {
                        item.SubItems.Add("");
                    }
                    LstDomain.Items.Add(item);
                }
                catch
                {
                }
            }

            LstDomain.EndUpdate();

            //display count
            statListPanel.ToolTipText = DirectoryTree.Properties["name"].Value.ToString() + "     " + results.Count.ToString() + "  objects";
            // For example, a container named Users with 12 results shows "Users     12  objects".
            // The same text is also the panel's tooltip.
            statListPanel.Text = DirectoryTree.Properties["name"].Value.ToString() + "     " + results.Count.ToString() + "  objects";
            results.Dispose();
            ds.Dispose();
        }

        /// <summary>
        /// Build the listview with the current directory
        /// </summary>
        public void BuildList()
        {
                // Requires an earlier BuildList(DirectoryEntry) call; until then Tag is null and
                // ToString throws. It opens the stored path with null user name and password and
                // Secure authentication.
                BuildList(new DirectoryEntry(LstDomain.Tag.ToString(), null, null, AuthenticationTypes.Secure));
        }
        /// <summary>
        /// Toggle the view.
        /// </summary>
        /// <param name="ViewToToggle"></param>
        public void ToggleView(View ViewToToggle)
        {
            LstDomain.BeginUpdate();
            LstDomain.View = ViewToToggle;

            LstDomain.EndUpdate();

        }

        /// <summary>
        /// Toggle advanced view.
        /// </summary>
        /// <param name="OnOff"></param>
        public void ToggleAdvancedView(bool OnOff)
        {
            advView = OnOff;
            // Reloads from Path_, not from the container reached by double-clicking, so the list
            // jumps back to the root entry. If Path_ was never set, BuildList receives null and
            // throws.
            BuildList(Path_);
        }

        #region Event Handlers
        private void DomainListView_Load(object sender, System.EventArgs e)
        {
                if(Path_ != null)
                {
                        BuildList(Path_);
                }
        }

        private void DomainListView_Resize(object sender, System.EventArgs e)
        {
                // The panel follows the status bar only while the bar is at least the panel's
                // MinWidth wide; below that, the panel keeps its last width.
                if (DomainListStatus.Width >= statListPanel.MinWidth)
                {
                        statListPanel.Width = DomainListStatus.Width;
                }
        }

        private void LstDomain_ColumnClick (object sender, ColumnClickEventArgs e)
        {
                // Because sortorder starts as "asc", the first header click sorts descending, and
                // the next click sorts ascending.
                if ( sortorder == "asc" )
                {
                        sortorder = "desc";
                }
                else if(sortorder == "desc")
                {
                        sortorder = "asc";
                }
                // Assigning a new ListViewItemSorter makes the ListView re-sort immediately with
                // the new column and direction.
                LstDomain.ListViewItemSorter = new ListViewItemComparer(e.Column, sortorder);
        }

        private void LstDomain_DoubleClick(object sender, System.EventArgs e)
        {
                // Double-clicking does nothing unless exactly one row is selected.
                if(LstDomain.SelectedItems.Count != 1)
                {
                        return;
                }
                DirectoryEntry child = new DirectoryEntry(LstDomain.SelectedItems[0].Tag.ToString(), null, null, AuthenticationTypes.Secure);
                // Only objects whose class is not one of these four leaf classes are opened as
                // containers, and the list is rebuilt with their children.
                if (child.SchemaClassName != "computer" && child.SchemaClassName != "user" && child.SchemaClassName != "contact" && child.SchemaClassName != "group")
                {
                    BuildList(child);
                }
        }
        #endregion

        /// <summary>
        /// Performs basic drag and drop opertations. Checks to see 
        /// if the object can be moved if not then it just ignores the 
        /// request
        /// </summary>
        #region Drag & Drop

        private void LstDomain_ItemDrag(object sender, ItemDragEventArgs e)
        {
                // The selected rows are copied into an array because that array is the payload of
                // the drag.
                ListViewItem[] list = new ListViewItem[LstDomain.SelectedItems.Count];
                int i = 0;
                foreach(ListViewItem item in LstDomain.SelectedItems)
                {
                        list[i] = item;
                        ++i;
                        
                }

                
                foreach(ListViewItem item in LstDomain.SelectedItems)
                {
                    DirectoryEntry child = new DirectoryEntry(item.Tag.ToString(), null, null, AuthenticationTypes.Secure);
                    // If any selected object has isCriticalSystemObject set to true, the handler
                    // returns and no drag starts, even for the other selected rows.
                    if(child.Properties["isCriticalSystemObject"].Contains(true))
                    {
                            return;
                    }
                }
                // A drop target must ask for the data under this exact format name to receive the
                // ListViewItem array.
                LstDomain.DoDragDrop(new DataObject("System.Windows.Forms.ListViewItem[]", list), DragDropEffects.Move);
        }

        private void LstDomain_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {
                // Offers the Move effect for any data that is dragged over the list.
                e.Effect = DragDropEffects.Move;
        }
        #endregion
    }
}
