/*
 * Builds the main window around a container tree and an object list, and keeps them, the toolbar
 * and the main menu in step. Selecting a node points the list and toolbar at its LDAP path and
 * records that path in a back/forward history. Tree nodes load two levels at once and one more
 * level on each expand. Renames, moves and drops reload the affected nodes and rebuild the list.
 * Switching Advanced Features rebuilds the whole tree with a different filter.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.DirectoryServices;
using TelraLin.ImgLib;
using TelraLin.Menus;
using TelraLin.Views;

namespace TelraLin
{
	/// <summary>
	/// The main form: the domain's containers in a tree on the left, the selected container's
	/// objects in DomainListView on the right, with the main menu, the toolbar and a context menu
	/// on each side.
	/// </summary>
	public class frmMain : System.Windows.Forms.Form
	{
		#region Member Variables
			/// <summary>
			/// Container-like classes that the tree shows, as in Advanced Export's location tree.
			/// </summary>
			const string ContainerFilter = "(|(objectClass=container)(objectClass=organizationalUnit)(objectClass=builtinDomain)(objectClass=dnsZone)(objectClass=dfsConfiguration)(objectClass=nTFRSSettings)(objectClass=fileLinkTracking)(objectClass=domainPolicy)(objectClass=rpcContainer)(objectClass=linkTrackVolumeTable)(objectClass=lostAndFound)(objectClass=msDS-QuotaContainer))";
			private System.Windows.Forms.TreeView treeDomain;
			private System.Windows.Forms.Splitter splitter1;
			private TelraLin.Views.DomainListView domainList;
			private TelraLin.Menus.TopToolBar topToolBar;
			private TelraLin.Menus.MainMenu mainMenu;
			private TelraLin.Menus.TreeContextMenu treeMenu;
			private TelraLin.Menus.TreeContextMenu listMenu;
			/// <summary>
			/// Paths of selected containers in selection order. TreeHistoryIndex points at the
			/// current one and stays -1 until the first selection.
			/// </summary>
			private ArrayList TreeHistory = new ArrayList();
			private int TreeHistoryIndex = -1;
			/// <summary>
			/// True only while the history handler changes the selection, so that AfterSelect skips
			/// recording.
			/// </summary>
			private bool inHistory = false;
			/// <summary>
			/// When false, the tree's searches leave out objects flagged showInAdvancedViewOnly.
			/// </summary>
			private bool advView = false;
		#endregion

		#region Constructors/Destructors
			public frmMain()
			{
				InitializeComponent();
				// The directory is queried before the form is shown. Selecting the root also fills
				// the list and records the first history entry.
				LoadTree();
			}
		#endregion

		#region Windows Form Designer generated code
			private void InitializeComponent()
			{
				this.treeDomain = new System.Windows.Forms.TreeView();
				this.splitter1 = new System.Windows.Forms.Splitter();
				this.domainList = new TelraLin.Views.DomainListView();
				this.topToolBar = new TelraLin.Menus.TopToolBar();
				this.mainMenu = new TelraLin.Menus.MainMenu();
				this.treeMenu = new TelraLin.Menus.TreeContextMenu();
				this.listMenu = new TelraLin.Menus.TreeContextMenu();
				this.SuspendLayout();
				// 
				// treeDomain
				// 
				this.treeDomain.Dock = System.Windows.Forms.DockStyle.Left;
				this.treeDomain.HideSelection = false;
				this.treeDomain.ImageList = ImageLibrary.frmMainImages();
				this.treeDomain.AllowDrop = true;
				this.treeDomain.ContextMenu = this.treeMenu;
				this.treeDomain.Name = "treeDomain";
				this.treeDomain.Size = new System.Drawing.Size(240, 520);
				this.treeDomain.TabIndex = 1;
				this.treeDomain.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeDomain_AfterSelect);
				this.treeDomain.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeDomain_BeforeExpand);
				this.treeDomain.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.treeDomain_AfterLabelEdit);
				this.treeDomain.DragOver += new System.Windows.Forms.DragEventHandler(this.treeDomain_DragOver);
				this.treeDomain.DragDrop += new System.Windows.Forms.DragEventHandler(this.treeDomain_DragDrop);
				this.treeDomain.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeDomain_MouseDown);
				// 
				// splitter1
				// 
				this.splitter1.Location = new System.Drawing.Point(240, 28);
				this.splitter1.Name = "splitter1";
				this.splitter1.Size = new System.Drawing.Size(3, 520);
				this.splitter1.TabIndex = 2;
				// 
				// domainList
				// 
				this.domainList.Dock = System.Windows.Forms.DockStyle.Fill;
				this.domainList.ListContext = this.listMenu;
				this.domainList.TreeAd = this.treeDomain;
				this.domainList.Name = "domainList";
				this.domainList.TabIndex = 3;
				this.domainList.AfterSelect += new TelraLin.Views.AfterSelectHandler(this.domainList_AfterSelect);
				// 
				// topToolBar
				// 
				this.topToolBar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
				this.topToolBar.DropDownArrows = true;
				this.topToolBar.Name = "topToolBar";
				this.topToolBar.ShowToolTips = true;
				this.topToolBar.TabIndex = 0;
				this.topToolBar.adView = this.domainList.LView;
				this.topToolBar.adTree = this.treeDomain;
				this.topToolBar.HistoryClicked += new TelraLin.Menus.HistoryClickedHandler(this.topToolBar_HistoryClicked);
				this.topToolBar.RefreshClicked += new TelraLin.Menus.RefreshClickedHandler(this.topToolBar_RefreshClicked);
				// 
				// mainMenu
				// 
				this.mainMenu.SourceControl = this;
				this.mainMenu.adView = this.domainList.LView;
				this.mainMenu.adTree = this.treeDomain;
				this.mainMenu.ViewChanged += new TelraLin.Menus.ViewChangedHandler(this.Menu_ViewChanged);
				// 
				// treeMenu, listMenu
				// 
				this.treeMenu.ViewChanged += new TelraLin.Menus.ViewChangedHandler(this.Menu_ViewChanged);
				this.treeMenu.ObjectAltered += new TelraLin.Menus.ObjectAlteredHandler(this.Menu_ObjectAltered);
				this.treeMenu.ServicesClicked += new TelraLin.Menus.ServicesClickedHandler(this.Menu_ServicesClicked);
				this.listMenu.ViewChanged += new TelraLin.Menus.ViewChangedHandler(this.Menu_ViewChanged);
				this.listMenu.ObjectAltered += new TelraLin.Menus.ObjectAlteredHandler(this.Menu_ObjectAltered);
				this.listMenu.ServicesClicked += new TelraLin.Menus.ServicesClickedHandler(this.Menu_ServicesClicked);
				// 
				// frmMain
				// 
				this.ClientSize = new System.Drawing.Size(800, 548);
				this.Controls.Add(this.domainList);
				this.Controls.Add(this.splitter1);
				this.Controls.Add(this.treeDomain);
				this.Controls.Add(this.topToolBar);
				this.Menu = this.mainMenu;
				this.Name = "frmMain";
				this.Text = "TelraLin";
				this.ResumeLayout(false);
			}
		#endregion

		#region Tree
			/// <summary>
			/// The root is the domain's default naming context; below it two levels of
			/// containers, and each expand loads the level under the one shown. The root is
			/// selected, so the list shows it.
			/// </summary>
			private void LoadTree()
			{
				treeDomain.BeginUpdate();
				treeDomain.Nodes.Clear();
				DirectoryEntry de = new DirectoryEntry("", null, null, AuthenticationTypes.Secure);
				string dn = de.Properties["distinguishedName"].Value.ToString();
				// The label turns "DC=corp,DC=local" into "corp.local". The Tag keeps the full
				// LDAP path that every other handler binds to.
				TreeNode root = new TreeNode(dn.Replace(",DC=", ".").Replace("DC=", ""));
				root.Tag = "LDAP://" + dn;
				root.ImageIndex = root.SelectedImageIndex = ImageLibrary.ImageIndex(de.SchemaClassName, treeDomain.ImageList);
				treeDomain.Nodes.Add(root);
				LoadNode(root);
				root.Expand();
				treeDomain.EndUpdate();
				// On an Advanced Features change this reselects the new root, so the list returns
				// to the domain root and a new history entry is added.
				treeDomain.SelectedNode = root;
			}

			private void LoadNode(TreeNode node)
			{
				// Clearing first makes a reload rebuild the children rather than duplicate them.
				// Loading the grandchildren too lets each child show an expand sign when it holds
				// containers.
				node.Nodes.Clear();
				AddKids(node);
				foreach (TreeNode child in node.Nodes)
				{
					AddKids(child);
				}
			}

			private void AddKids(TreeNode node)
			{
				DirectorySearcher ds = new DirectorySearcher();
				ds.SearchRoot = new DirectoryEntry(node.Tag.ToString(), null, null, AuthenticationTypes.Secure);
				ds.Filter = advView ? ContainerFilter : "(&" + ContainerFilter + "(!(showInAdvancedViewOnly=TRUE)))";
				ds.SearchScope = SearchScope.OneLevel;
				// Appends to whatever the node already holds, so the node must be empty. LoadNode
				// clears it first, and BeforeExpand checks Count.
				foreach (SearchResult sr in ds.FindAll())
				{
					DirectoryEntry child = sr.GetDirectoryEntry();
					TreeNode tn = new TreeNode(child.Properties["name"].Value.ToString());
					tn.Tag = child.Path;
					tn.ImageIndex = tn.SelectedImageIndex = ImageLibrary.ImageIndex(child.SchemaClassName, treeDomain.ImageList);
					node.Nodes.Add(tn);
				}
			}

			private TreeNode FindNode(TreeNodeCollection nodes, string path)
			{
				foreach (TreeNode tn in nodes)
				{
					// Depth-first, case-insensitive match on the Tag path; returns null when
					// nothing matches.
					if (String.Compare(tn.Tag.ToString(), path, true) == 0)
					{
						return tn;
					}
					TreeNode found = FindNode(tn.Nodes, path);
					if (found != null)
					{
						return found;
					}
				}
				return null;
			}

			private void treeDomain_BeforeExpand(object sender, TreeViewCancelEventArgs e)
			{
				foreach (TreeNode child in e.Node.Nodes)
				{
					// Only children with nothing loaded are searched. A child that truly holds no
					// containers is searched again on every expand.
					if (child.Nodes.Count == 0)
					{
						AddKids(child);
					}
				}
			}

			private void treeDomain_MouseDown(object sender, MouseEventArgs e)
			{
				// A right click selects the node under the mouse, so the context menu acts on it.
				TreeNode tn = treeDomain.GetNodeAt(e.X, e.Y);
				if (e.Button == MouseButtons.Right && tn != null)
				{
					treeDomain.SelectedNode = tn;
				}
			}

			private void treeDomain_AfterSelect(object sender, TreeViewEventArgs e)
			{
				DirectoryEntry de = new DirectoryEntry(e.Node.Tag.ToString(), null, null, AuthenticationTypes.Secure);
				domainList.ChangePath(de);
				topToolBar.Path = e.Node.Tag.ToString();
				topToolBar.DisableEnableButtons(de);
				if (!inHistory)
				{
					// A new selection drops the entries ahead of the current one.
					if (TreeHistoryIndex < TreeHistory.Count - 1)
					{
						// With five entries and the index at 1 after going back, entries 2 to 4
						// are removed and the new path is added at 2.
						TreeHistory.RemoveRange(TreeHistoryIndex + 1, TreeHistory.Count - TreeHistoryIndex - 1);
					}
					TreeHistory.Add(e.Node.Tag.ToString());
					TreeHistoryIndex = TreeHistory.Count - 1;
				}
				topToolBar.DisableEnableHistoryButtons(TreeHistory, TreeHistoryIndex);
				mainMenu.toolsMenu_Popup();
			}

			private void treeDomain_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
			{
				treeDomain.LabelEdit = false;
				// A null label means the edit was cancelled or left unchanged, so nothing is
				// renamed.
				if (e.Label == null)
				{
					return;
				}
				string oldPath = e.Node.Tag.ToString();
				try
				{
					DirectoryEntry de = new DirectoryEntry(oldPath, null, null, AuthenticationTypes.Secure);
					// Keeps the naming attribute ("CN=", "OU=") of the distinguished name.
					de.Rename(de.Properties["distinguishedName"].Value.ToString().Substring(0, 3) + e.Label);
					// Later binds and FindNode lookups then use the renamed path.
					e.Node.Tag = de.Path;
					// The children, and the list and toolbar where they show this container, take
					// the new paths.
					LoadNode(e.Node);
					if (String.Compare(domainList.LView.Tag.ToString(), oldPath, true) == 0)
					{
						domainList.ChangePath(de);
					}
					if (String.Compare(topToolBar.Path, oldPath, true) == 0)
					{
						topToolBar.Path = de.Path;
					}
				}
				catch (Exception ex)
				{
					// Cancelling the edit puts the old label back, so the tree matches the
					// unrenamed object.
					e.CancelEdit = true;
					MessageBox.Show(this, "Failed renaming object for the following reason:\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}

			private void treeDomain_DragOver(object sender, DragEventArgs e)
			{
				if (e.Data.GetDataPresent("System.Windows.Forms.ListViewItem[]"))
				{
					e.Effect = DragDropEffects.Move;
				}
				else
				{
					e.Effect = DragDropEffects.None;
				}
			}

			/// <summary>
			/// Moves the objects dragged from the list into the container of the node they are
			/// dropped on.
			/// </summary>
			private void treeDomain_DragDrop(object sender, DragEventArgs e)
			{
				// The drop point arrives in screen coordinates and must be converted before
				// hit-testing the tree.
				TreeNode target = treeDomain.GetNodeAt(treeDomain.PointToClient(new Point(e.X, e.Y)));
				ListViewItem[] items = (ListViewItem[])e.Data.GetData("System.Windows.Forms.ListViewItem[]");
				if (target == null || items == null)
				{
					return;
				}
				DirectoryEntry parent = new DirectoryEntry(target.Tag.ToString(), null, null, AuthenticationTypes.Secure);
				try
				{
					foreach (ListViewItem item in items)
					{
						// Items are moved one by one from the path in each item's Tag. A failure
						// stops the rest, and earlier moves stand.
						new DirectoryEntry(item.Tag.ToString(), null, null, AuthenticationTypes.Secure).MoveTo(parent);
					}
				}
				catch (Exception ex)
				{
					MessageBox.Show(this, "Failed moving object(s) for the following reason:\n" + ex.Message, "Move Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				// Runs even after a failure, so the tree and list show what actually moved.
				LoadNode(target);
				domainList.BuildList();
			}
		#endregion

		#region Menu and toolbar events
			private void domainList_AfterSelect(object sender, EventArgs e)
			{
				mainMenu.toolsMenu_Popup();
			}

			private void Menu_ViewChanged(object sender, ViewChangeEventArgs e)
			{
				// WhichView 0 changes only the list's layout. WhichView 1 changes Advanced
				// Features, which needs both views rebuilt.
				if (e.WhichView == 0)
				{
					domainList.ToggleView(e.ViewType);
				}
				else if (e.WhichView == 1)
				{
					advView = e.AdvancedView;
					domainList.ToggleAdvancedView(advView);
					LoadTree();
				}
			}

			private void Menu_ObjectAltered(object sender, ObjectAlteredEventArgs e)
			{
				TreeContextMenu menu = (TreeContextMenu)sender;
				if (menu.TreeNodeMoved != null)
				{
					// Moved from the tree: the selected node, to the path TreeNodeMoved holds.
					MoveNode(treeDomain.SelectedNode, menu.TreeNodeMoved);
					// Cleared so the next ObjectAltered from the same menu is not taken as another
					// tree move.
					menu.TreeNodeMoved = null;
				}
				else if (e.Path != null)
				{
					TreeNode altered = FindNode(treeDomain.Nodes, e.Path);
					if (altered != null)
					{
						try
						{
							// If the old path no longer binds, the reload throws and the container
							// is looked up by name instead.
							LoadNode(altered);
						}
						catch (Exception)
						{
							// Moved from the list: its new path is that of the container of its
							// name that the tree does not hold.
							DirectorySearcher ds = new DirectorySearcher();
							// The name is escaped for the LDAP filter. Backslash comes first, so
							// the backslashes added for *, ( and ) are not escaped again.
							ds.Filter = "(&" + ContainerFilter + "(name=" + altered.Text.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29") + "))";
							string newPath = null;
							// Of several matches not in the tree, the last one wins. With none,
							// newPath stays null.
							foreach (SearchResult sr in ds.FindAll())
							{
								string path = sr.GetDirectoryEntry().Path;
								if (FindNode(treeDomain.Nodes, path) == null)
								{
									newPath = path;
								}
							}
							// A null newPath still removes the node, leaving it out of the tree.
							MoveNode(altered, newPath);
						}
					}
				}
				domainList.BuildList();
			}

			/// <summary>
			/// A moved container leaves its old place in the tree (its parent is selected when it
			/// was), and shows under its new parent where the tree holds that parent.
			/// </summary>
			private void MoveNode(TreeNode node, string newPath)
			{
				if (node == treeDomain.SelectedNode)
				{
					// The selection moves before removal, so the list and toolbar follow a node
					// that stays in the tree.
					treeDomain.SelectedNode = node.Parent;
				}
				node.Remove();
				// The new parent is found by the moved entry's parent path. If the tree does not
				// hold that container, the node is simply dropped.
				TreeNode parent = newPath == null ? null : FindNode(treeDomain.Nodes, new DirectoryEntry(newPath, null, null, AuthenticationTypes.Secure).Parent.Path);
				if (parent != null)
				{
					node.Tag = newPath;
					parent.Nodes.Add(node);
					LoadNode(node);
				}
			}

			private void Menu_ServicesClicked(object sender, ServicesClickEventArgs e)
			{
				Form services = new Form();
				services.Text = "Services on " + e.Computer;
				services.Size = new Size(460, 400);
				ServiceListView serviceList = new ServiceListView(e.Computer);
				serviceList.Dock = DockStyle.Fill;
				// Empty user name and password: the current account is used.
				serviceList.UserName = "";
				serviceList.Password = "";
				services.Controls.Add(serviceList);
				serviceList.GO();
				services.Show();
			}

			private void topToolBar_HistoryClicked(object sender, HistoryClickEventArgs e)
			{
				// Back and forward each step one entry. An index outside the list, or a path no
				// longer in the tree, changes nothing.
				int index = e.Forward ? TreeHistoryIndex + 1 : TreeHistoryIndex - 1;
				// The history holds paths: the tree's nodes are replaced on every reload.
				TreeNode node = index < 0 || index >= TreeHistory.Count ? null : FindNode(treeDomain.Nodes, (string)TreeHistory[index]);
				if (node == null)
				{
					return;
				}
				TreeHistoryIndex = index;
				// The AfterSelect this raises moves the list but leaves the history as it is.
				inHistory = true;
				treeDomain.SelectedNode = node;
				inHistory = false;
				topToolBar.DisableEnableHistoryButtons(TreeHistory, TreeHistoryIndex);
			}

			private void topToolBar_RefreshClicked(object sender, EventArgs e)
			{
				// Only the selected node's levels are reloaded. The list is rebuilt even when
				// nothing is selected.
				if (treeDomain.SelectedNode != null)
				{
					LoadNode(treeDomain.SelectedNode);
				}
				domainList.BuildList();
			}
		#endregion
	}
}
