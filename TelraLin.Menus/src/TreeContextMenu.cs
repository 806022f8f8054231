/*
 * Builds a right-click menu for a TreeView or ListView of directory objects, where each node's or
 * item's Tag holds a directory path and a ListView's own Tag holds the container it shows. The
 * menu is cleared and rebuilt each time it opens, based on the current selection. A single
 * selected object gets a menu chosen by its schema class and flags. A tree with nothing selected
 * gets Help, and any other source with no single selection gets the container menu. Handlers bind
 * to the selected path, open dialogs or forms, commit directory changes or start management
 * consoles, and report changes, view choices and the services request to the owner through the
 * ObjectAltered, ViewChanged and ServicesClicked events.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.DirectoryServices;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;
using WinRadar;

namespace TelraLin.Menus
{
	/// <summary>
	/// Every branch on the source control compares its full type name as a string, so only an exact
	/// TreeView or ListView matches. A control derived from either falls through to the other
	/// paths.
	/// </summary>
	public class TreeContextMenu : ContextMenu
	{
		/// <summary>
		/// Move_Click sets this to the path of the entry moved from a tree, so the owner can find
		/// the node after its refresh.
		/// </summary>
		string TreeNodeMoved_;

		public String TreeNodeMoved{
			set{
				TreeNodeMoved_ = value;
			}
			get{
				return TreeNodeMoved_;
			}
		}

		#region Event Delegates
		/// <summary>
		/// Raised after a change to the directory or a refresh request. It carries the source
		/// control and a path, usually the selected object or the list's container, which the owner
		/// is expected to reload.
		/// </summary>
		public event ObjectAlteredHandler ObjectAltered;
		/// <summary>
		/// Fires only when a handler is attached; with no subscriber, the change is still made but
		/// nothing is refreshed.
		/// </summary>
		protected virtual void OnObjectAltered(ObjectAlteredEventArgs e) {      
			if (ObjectAltered != null)
				ObjectAltered(this, e); 
		}
		#endregion
		#region Event Delegates
		/// <summary>
		/// Raised by the View submenu. It carries the chosen view, the advanced flag, and 0 for a
		/// style change or 1 for the Advanced Features toggle.
		/// </summary>
		public event ViewChangedHandler ViewChanged;
		protected virtual void OnViewChanged(ViewChangeEventArgs e) {      
			if (ViewChanged != null)
				ViewChanged(this, e); 
		}
		#endregion

		#region Services Clicked
		/// <summary>
		/// Raised by Manage &gt; Services with the computer's cn. This class opens no services
		/// window itself; the subscriber handles it.
		/// </summary>
		public event ServicesClickedHandler ServicesClicked;
		protected virtual void OnServicesClicked(ServicesClickEventArgs e) {      
			if (ServicesClicked != null)
				ServicesClicked(this, e); 
		}
		#endregion
		

		/// <summary>
		/// Native property sheet entry point, called only from PropertyWorker on its own thread. It
		/// takes the object's path as a wide string and a module instance handle.
		/// </summary>
		[DllImport("proplib.dll", EntryPoint="ShowProperties")]
		private static extern int ShowProperties(
			[In][MarshalAs(UnmanagedType.LPWStr)] string path,
			IntPtr hInstance);

		/// <summary>
		/// Used by Properties_Click to find a window already titled "&lt;name&gt; Properties". A
		/// zero handle means none is open.
		/// </summary>
		[DllImport("user32.dll", EntryPoint="FindWindow")]
		private static extern 
			IntPtr FindWindow(String lpClassName, String lpWindowName);

		/// <summary>
		/// Raises an existing property window instead of opening a second one for the same object.
		/// </summary>
		[ DllImport( "user32.dll", EntryPoint = "BringWindowToTop" )]	
		private static extern 
			bool BringWindowToTop(IntPtr hWnd);
   
		/// <summary>
		/// Path of the object whose property sheet PropertyWorker opens. It is written on the UI
		/// thread just before the worker thread starts.
		/// </summary>
		private string PropertyTag = string.Empty;
		/// <summary>
		/// Instance handle of this module, handed to the property sheet with PropertyTag.
		/// </summary>
		private IntPtr PropertyInstance = IntPtr.Zero;
		/// <summary>
		/// Whether Advanced Features is on. It is flipped by AdvancedView_Click and shown as the
		/// check mark in the View submenu.
		/// </summary>
		private bool advView = false;
		/// <summary>
		/// Last view style chosen, so that toggling Advanced Features reports the current style
		/// rather than a default. It starts as Details.
		/// </summary>
		private View WhatView = View.Details;

		/// <summary>
		/// Subscribing to Popup makes the menu rebuild itself every time it opens, so it always
		/// reflects the selection at that moment.
		/// </summary>
		public TreeContextMenu()
		{
			this.Popup +=new EventHandler(TreeContextMenu_Popup);
		}

		private void TreeContextMenu_Popup(object sender, EventArgs e)
		{
			// Items from the previous opening are dropped first; every Generate method only
			// appends.
			this.MenuItems.Clear();
			string Tag = GetTag();
			// GetTag gives a path only for one selected list item or a selected tree node. With
			// two or more list items selected, it returns null and the common menu is used.
			if(Tag != null)
			{
				GenerateObjectMenu(new DirectoryEntry(Tag, null, null, AuthenticationTypes.Secure));
			}
			else if(Tag == null && this.SourceControl.GetType().ToString() == "System.Windows.Forms.TreeView")
			{
				// A tree with no selected node only gets this item, and it has no click handler.
				this.MenuItems.Add("Help");
			}
			else
			{
				// Reached for a list with zero or several selected items. GenerateCommonMenu casts
				// the source to ListView.
				GenerateCommonMenu();
			}
		}

		#region Object Action Events
		/// <summary>
		/// Gathers one entry per selected list item, or the tree's selected node, and hands them
		/// all to MoveDialog. After OK, it raises ObjectAltered so the owner reloads.
		/// </summary>
		private void Move_Click(Object sender, EventArgs e)
		{
			ArrayList objEntArray = new ArrayList();
			if(this.SourceControl.GetType().ToString() == "System.Windows.Forms.ListView")
			{
				ListView DomainListView = (ListView)this.SourceControl;
				foreach(ListViewItem item in DomainListView.SelectedItems)
				{
					objEntArray.Add(new DirectoryEntry(item.Tag.ToString(), null, null, AuthenticationTypes.Secure));
				}
			}
			else if(this.SourceControl.GetType().ToString() == "System.Windows.Forms.TreeView")
			{
				TreeView DomainTreeView = (TreeView)this.SourceControl;
				objEntArray.Add(new DirectoryEntry(DomainTreeView.SelectedNode.Tag.ToString(), null, null, AuthenticationTypes.Secure));
			}
			MoveDialog moveDialog = new MoveDialog(objEntArray);
			DirectoryEntry rootDe = new DirectoryEntry("", null, null, AuthenticationTypes.Secure);
			moveDialog.RootEntry = rootDe;
			moveDialog.AdvView = false;
			if(moveDialog.ShowDialog() == DialogResult.OK)
			{
				// Only a tree records the moved path. For a list, the refresh of the container is
				// enough.
				if(this.SourceControl.GetType().ToString() == "System.Windows.Forms.TreeView")
				{
					DirectoryEntry childEnt = (DirectoryEntry)objEntArray[0];
					TreeNodeMoved_ = childEnt.Path;
				} 
				// GetTag is read again here. For a list with several items selected it is null, so
				// the event then carries no path.
				OnObjectAltered(new ObjectAlteredEventArgs(this.SourceControl, GetTag()));
			}
		}

		/// <summary>
		/// Starts in-place label editing. The directory rename happens later in
		/// DomainListView_AfterLabelEdit, and only for the list.
		/// </summary>
		private void Rename_Click(Object sender, EventArgs e)
		{
			if(this.SourceControl.GetType().ToString() == "System.Windows.Forms.ListView")
			{
				ListView DomainListView = (ListView)this.SourceControl;
				// Renaming from a list needs exactly one selected item, because the edit callback
				// looks up a single item by index.
				if(DomainListView.SelectedItems.Count == 1)
				{
					DomainListView.LabelEdit = true;
					DomainListView.SelectedItems[0].BeginEdit();
					// Removing the handler before adding it keeps exactly one subscription,
					// however many times Rename is chosen; otherwise each rename would run once
					// per earlier click.
					DomainListView.AfterLabelEdit -= new LabelEditEventHandler(DomainListView_AfterLabelEdit);
					DomainListView.AfterLabelEdit += new LabelEditEventHandler(DomainListView_AfterLabelEdit);
				}
			}
			else if(this.SourceControl.GetType().ToString() == "System.Windows.Forms.TreeView")
			{
				TreeView DomainTreeView = (TreeView)this.SourceControl;
				// For a tree, only label editing is turned on; this class attaches no
				// AfterLabelEdit handler to the tree.
				DomainTreeView.LabelEdit = true;
				DomainTreeView.SelectedNode.BeginEdit();
			}
		}

		/// <summary>
		/// Exports the children of the single selected container, reached from the Export List item
		/// that is shown for organizational units and domains.
		/// </summary>
		private void ExportList_Click(Object sender, EventArgs e)
		{
			string Tag = GetTag();
			ExportList(new DirectoryEntry(Tag, null, null, AuthenticationTypes.Secure));
		}

		/// <summary>
		/// Only a ListView source binds to a real object here, using the first selected item. Its
		/// cn and the domain name from GetDomain are passed to the form.
		/// </summary>
		private void Uninstall_Click(Object sender, EventArgs e)
		{
			// Starts as an unbound entry, which is replaced only when the source is a ListView.
			DirectoryEntry computerObject = new DirectoryEntry();

			if(this.SourceControl.GetType().ToString() == "System.Windows.Forms.ListView")
			{
				ListView DomainListView = (ListView)this.SourceControl;
				
				computerObject = new DirectoryEntry(DomainListView.SelectedItems[0].Tag.ToString(), null, null, AuthenticationTypes.Secure);
			}
			// These computer tools are offered only from the object menu, which Popup builds when
			// GetTag returned a path. For a list this means exactly one item is selected, so
			// GetDomain can bind.
			UninstallerForm form = new UninstallerForm(computerObject.Properties["cn"].Value.ToString(), GetDomain(), "\\root\\cimv2");
			form.Show();
		}

		private void Enable_Click(Object sender, EventArgs e)
		{
			DisableEnableUser("enable");
		}

		private void Disable_Click(Object sender, EventArgs e)
		{
			DisableEnableUser("disable");
		}

		/// <summary>
		/// The new user goes into the selected object when one is selected, for example an OU in
		/// the tree. Otherwise it goes into the container held in the ListView's Tag.
		/// </summary>
		private void User_Click(Object sender, EventArgs e)
		{
			AddUser addUser;
			if(GetTag() != null)
			{
				addUser = new AddUser(new DirectoryEntry(GetTag(), null, null, AuthenticationTypes.Secure));
				addUser.Text = "New Object - User";
			}
			else
			{
				// Reached only when GetTag is null, meaning the list has no single selection; the
				// cast assumes the source is a ListView.
				ListView DomainListView = (ListView)this.SourceControl;
				addUser = new AddUser(new DirectoryEntry(DomainListView.Tag.ToString(), null, null, AuthenticationTypes.Secure));
				addUser.Text = "New Object - User";
			}

			if(addUser.ShowDialog() == DialogResult.OK)
			{
				// The refresh path is the selected object, or null when the dialog was opened from
				// a list's empty space.
				OnObjectAltered(new ObjectAlteredEventArgs(this.SourceControl, GetTag()));
			}
		}

		/// <summary>
		/// Same flow as User_Click with a different window title; both open the AddUser dialog.
		/// </summary>
		private void InetOrgPerson_Click(object sender, EventArgs e)
		{
			AddUser addUser;
			if(GetTag() != null)
			{
				addUser = new AddUser(new DirectoryEntry(GetTag(), null, null, AuthenticationTypes.Secure));
				addUser.Text = "New Object - InetOrgPerson";
			}
			else
			{
				ListView DomainListView = (ListView)this.SourceControl;
				addUser = new AddUser(new DirectoryEntry(DomainListView.Tag.ToString(), null, null, AuthenticationTypes.Secure));
				addUser.Text = "New Object - InetOrgPerson";
			}

			if(addUser.ShowDialog() == DialogResult.OK)
			{
				OnObjectAltered(new ObjectAlteredEventArgs(this.SourceControl, GetTag()));
			}
		}

		/// <summary>
		/// The Group, OU, Contact and Computer handlers all pick their container the same way as
		/// User_Click and raise ObjectAltered only when their dialog returns OK.
		/// </summary>
		private void Group_Click(Object sender, EventArgs e)
		{
			AddGroupDialog addGroup;
			if(GetTag() != null)
			{
				addGroup = new AddGroupDialog(new DirectoryEntry(GetTag(), null, null, AuthenticationTypes.Secure));
			}
			else
			{
				ListView DomainListView = (ListView)this.SourceControl;
				addGroup = new AddGroupDialog(new DirectoryEntry(DomainListView.Tag.ToString(), null, null, AuthenticationTypes.Secure));
			}

			if(addGroup.ShowDialog() == DialogResult.OK)
			{
				OnObjectAltered(new ObjectAlteredEventArgs(this.SourceControl, GetTag()));
			}
		}

		private void OU_Click(object sender, EventArgs e)
		{
			AddOuDialog addOu;
			if(GetTag() != null)
			{
				addOu = new AddOuDialog(new DirectoryEntry(GetTag(), null, null, AuthenticationTypes.Secure));
			}
			else
			{
				ListView DomainListView = (ListView)this.SourceControl;
				addOu = new AddOuDialog(new DirectoryEntry(DomainListView.Tag.ToString(), null, null, AuthenticationTypes.Secure));
			}

			if(addOu.ShowDialog() == DialogResult.OK)
			{
				OnObjectAltered(new ObjectAlteredEventArgs(this.SourceControl, GetTag()));
			}
		}

		private void Contact_Click(object sender, EventArgs e)
		{
			AddContactDialog addContact = new AddContactDialog();
			if(GetTag() != null)
			{
				addContact.DirEntry = new DirectoryEntry(GetTag(), null, null, AuthenticationTypes.Secure);
			}
			else
			{
				ListView DomainListView = (ListView)this.SourceControl;
				addContact.DirEntry = new DirectoryEntry(DomainListView.Tag.ToString(), null, null, AuthenticationTypes.Secure);
			}

			if(addContact.ShowDialog() == DialogResult.OK)
			{
				OnObjectAltered(new ObjectAlteredEventArgs(this.SourceControl, GetTag()));
			}
		}

		private void Computer_Click(object sender, EventArgs e)
		{
			AddComputerDialog addComputer;
			if(GetTag() != null)
			{
				addComputer = new AddComputerDialog(new DirectoryEntry(GetTag(), null, null, AuthenticationTypes.Secure));
			}
			else
			{
				ListView DomainListView = (ListView)this.SourceControl;
				addComputer = new AddComputerDialog(new DirectoryEntry(DomainListView.Tag.ToString(), null, null, AuthenticationTypes.Secure));
			}

			if(addComputer.ShowDialog() == DialogResult.OK)
			{
				OnObjectAltered(new ObjectAlteredEventArgs(this.SourceControl, GetTag()));
			}
		}

		/// <summary>
		/// A tree deletes its one selected node, while a list deletes every selected item after a
		/// single confirmation. Each deletion is recursive through DeleteTree.
		/// </summary>
		private void Delete_Click(Object sender, EventArgs e)
		{
			if(this.SourceControl.GetType().ToString() == "System.Windows.Forms.TreeView")
			{
				TreeView DomainTreeView = (TreeView)this.SourceControl;
				DialogResult deleteAnswer = MessageBox.Show(this.SourceControl.Parent, "Are you sure you want to delete this object?", "Confirm Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
				if(deleteAnswer == DialogResult.Yes)
				{
					try
					{
						DirectoryEntry delEntry = new DirectoryEntry(DomainTreeView.SelectedNode.Tag.ToString(), null, null, AuthenticationTypes.Secure);
						// The parent entry is taken before the delete, because its path is what
						// the owner must reload afterwards.
						DirectoryEntry parentEntry = delEntry.Parent;
						// The parent node is saved before Remove so that selection can move to it
						// once the deleted node is gone.
						TreeNode parentNode = DomainTreeView.SelectedNode.Parent;
						// DeleteTree runs before the tree node is removed, so a failed delete leaves
						// the node in place.
						delEntry.DeleteTree();
						DomainTreeView.SelectedNode.Remove();
						DomainTreeView.SelectedNode = parentNode;
						DomainTreeView.Select();
						OnObjectAltered(new ObjectAlteredEventArgs(this.SourceControl, parentEntry.Path));
					}
					catch(Exception ex)
					{
						MessageBox.Show(this.SourceControl.Parent, "Could not delete object for the following reason:\n" + ex.Message, "Delete Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
						return;
					}
				}
			}
			
			// This check is separate from the tree branch, but a source matches at most one of the
			// two type names.
			if(this.SourceControl.GetType().ToString() == "System.Windows.Forms.ListView")
			{
				ListView DomainListView = (ListView)this.SourceControl;
				DialogResult deleteAnswer = MessageBox.Show(this.SourceControl.Parent, "Are you sure you want to delete the " + DomainListView.SelectedItems.Count.ToString() + " selected objects?", "Confirm Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
				if(deleteAnswer == DialogResult.Yes)
				{
					try
					{
						// Deletes run one at a time. If one throws, the items deleted before it
						// stay deleted and ObjectAltered is not raised.
						foreach(ListViewItem deleteItem in DomainListView.SelectedItems)
						{
							DirectoryEntry delEntry = new DirectoryEntry(deleteItem.Tag.ToString(), null, null, AuthenticationTypes.Secure);
							delEntry.DeleteTree();
						}
						// The list's Tag is the container being shown, so the whole container view
						// is reloaded.
						OnObjectAltered(new ObjectAlteredEventArgs(this.SourceControl, DomainListView.Tag.ToString()));
					}
					catch(Exception ex)
					{
						MessageBox.Show(this.SourceControl.Parent, "Could not delete the selected objects for the following reason:\n" + ex.Message, "Delete Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				} 
			}
		}
		#endregion

		#region View Events
		/// <summary>
		/// Each view-style handler records the style in WhatView, then reports it with the current
		/// advanced flag and kind 0.
		/// </summary>
		private void LargeIcon_Click(Object sender, EventArgs e)
		{
			WhatView = View.LargeIcon;
			OnViewChanged(new ViewChangeEventArgs(View.LargeIcon, advView, 0));
		}
		private void SmallIcon_Click(Object sender, EventArgs e)
		{
			WhatView = View.SmallIcon;
			OnViewChanged(new ViewChangeEventArgs(View.SmallIcon, advView, 0));
		}
		private void List_Click(object sender, EventArgs e)
		{
			WhatView = View.List;
			OnViewChanged(new ViewChangeEventArgs(View.List, advView, 0));
		}
		private void Details_Click(object sender, EventArgs e)
		{
			WhatView = View.Details;
			OnViewChanged(new ViewChangeEventArgs(View.Details, advView, 0));
		}

		/// <summary>
		/// Flips the advanced flag and reports it with kind 1, keeping the remembered style. For
		/// example, with Details remembered and the flag off, the event carries Details, true and
		/// 1.
		/// </summary>
		private void AdvancedView_Click(object sender, EventArgs e)
		{
			if (advView)
			{
				advView = false;
				OnViewChanged(new ViewChangeEventArgs(WhatView, false, 1));
			}
			else
			{
				advView = true;
				OnViewChanged(new ViewChangeEventArgs(WhatView, true, 1));
			}
		}
		#endregion

		/// <summary>
		/// Opens the native property sheet for the selected object, or raises the one already open,
		/// matched by its window title.
		/// </summary>
		private void Properties_Click(Object sender, EventArgs e)
		{
			DirectoryEntry adObject = new DirectoryEntry(GetTag(), null, null, AuthenticationTypes.Secure);

			string adObjName = adObject.Properties["name"].Value.ToString();
			// The title is matched against the object's name attribute, for example "PC1
			// Properties", not its full path.
			IntPtr hWnd = FindWindow(null, adObjName + " Properties");
			// With no window found, a worker thread is started. Otherwise the existing window is
			// brought forward.
			if((int)hWnd == 0)
			{
				try 
				{
					Type type = GetType();
					// The handle of the module that contains this class is passed to the native
					// sheet along with the path.
					PropertyInstance = System.Runtime.InteropServices.Marshal.GetHINSTANCE(type.Module);
					PropertyTag = adObject.Path;

					// The native property sheet runs on its own STA background thread, so the
					// menu's UI thread is not blocked while it is open. Being a background thread,
					// it does not keep the process alive on exit. PropertyTag and PropertyInstance
					// are set before the start because the worker reads them.
					Thread WorkItem = new Thread(new ThreadStart(PropertyWorker));
					WorkItem.ApartmentState = ApartmentState.STA;
					WorkItem.IsBackground = true;
					WorkItem.Start();
				}
				catch(NullReferenceException ex)
				{
					MessageBox.Show(this.SourceControl.Parent, "Could not display properties for the following reason:\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			else
			{	
				BringWindowToTop(hWnd);
			}	
		}

		private void AdvancedExport_Click(Object sender, EventArgs e)
		{
			explib.Export exp = new explib.Export();
			// The location tree's tags are "LDAP://" and the distinguished name.
			exp.Path = "LDAP://" + new DirectoryEntry(GetTag(), null, null, AuthenticationTypes.Secure).Properties["distinguishedName"].Value.ToString();
			exp.Show();		
		}

		/// <summary>
		/// Starts a user update with a null argument; the selected OU is not passed in.
		/// </summary>
		private void UpdateUsers_Click(Object sender, EventArgs e)
		{
			userlib.UpdateUsersForm updateFrm = new userlib.UpdateUsersForm();
			updateFrm.StartUserUpdate(null);
		}

		/// <summary>
		/// Starts the Computer Management console aimed at the selected computer. A start failure
		/// is shown in a message box over the source control.
		/// </summary>
		private void Manage_Click(Object sender, EventArgs e)
		{
			DirectoryEntry adObject = new DirectoryEntry(GetTag(), null, null, AuthenticationTypes.Secure);
			Process aProcess = new Process();
				
			try 
			{
				aProcess.StartInfo.FileName = "compmgmt.msc";
				// The name attribute is prefixed with two backslashes, so "PC1" becomes
				// "/computer=\\PC1".
				aProcess.StartInfo.Arguments = "/computer=\\\\" + adObject.Properties["name"].Value.ToString();
				aProcess.Start();

			} 
			catch(Exception ex) 
			{
				MessageBox.Show(this.SourceControl, "Error loading computer management for the following reason:\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);			
			}
		}

		/// <summary>
		/// Same launch pattern as Manage_Click, for the event viewer console.
		/// </summary>
		private void EventViewer_Click(Object sender, EventArgs e)
		{
			DirectoryEntry adObject = new DirectoryEntry(GetTag(), null, null, AuthenticationTypes.Secure);
			Process aProcess = new Process();
				
			try 
			{
				aProcess.StartInfo.FileName = "eventvwr.msc";
				aProcess.StartInfo.Arguments = "/computer=\\\\" + adObject.Properties["name"].Value.ToString();
				aProcess.Start();
			} 
			catch(Exception ex) 
			{
				MessageBox.Show(this.SourceControl, "Error loading computer management for the following reason:\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);			
			}
		}

		/// <summary>
		/// Same launch pattern as Manage_Click, for the local users and groups console.
		/// </summary>
		private void LocalUser_Click(Object sender, EventArgs e)
		{
			DirectoryEntry adObject = new DirectoryEntry(GetTag(), null, null, AuthenticationTypes.Secure);
			Process aProcess = new Process();
				
			try 
			{
				aProcess.StartInfo.FileName = "lusrmgr.msc";
				aProcess.StartInfo.Arguments = "/computer=\\\\" + adObject.Properties["name"].Value.ToString();
				aProcess.Start();
			} 
			catch(Exception ex) 
			{
				MessageBox.Show(this.SourceControl, "Error loading computer management for the following reason:\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);			
			}
		}

		/// <summary>
		/// A tree reloads the selected node's path, and a list reloads its container path from its
		/// Tag.
		/// </summary>
		private void Refresh_Click(Object sender, EventArgs e)
		{
			if(this.SourceControl.GetType().ToString() == "System.Windows.Forms.TreeView")
			{
				OnObjectAltered(new ObjectAlteredEventArgs(this.SourceControl, GetTag()));
			}
			else if(this.SourceControl.GetType().ToString() == "System.Windows.Forms.ListView")
			{
				ListView DomainListView = (ListView)this.SourceControl;
				OnObjectAltered(new ObjectAlteredEventArgs(this.SourceControl, DomainListView.Tag.ToString()));
			}
		}

		private void UserComputersView_Click(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Hotfix, IP info, process, printer, lock, logged-on-user, shutdown and log-off handlers
		/// all follow Uninstall_Click. They bind the first selected list item and pass its cn and
		/// the domain from GetDomain.
		/// </summary>
		private void Hotfixes_Click(Object sender, EventArgs e)
		{
			DirectoryEntry computerObject = new DirectoryEntry();

			if(this.SourceControl.GetType().ToString() == "System.Windows.Forms.ListView")
			{
				ListView DomainListView = (ListView)this.SourceControl;
				
				computerObject = new DirectoryEntry(DomainListView.SelectedItems[0].Tag.ToString(), null, null, AuthenticationTypes.Secure);
			}
			// The namespace string is passed second here, while UninstallerForm takes the domain
			// second and the namespace third.
			HotFixForm form = new HotFixForm(computerObject.Properties["cn"].Value.ToString(), "\\root\\cimv2", GetDomain());
			form.Show();
		}

		private void IPInfo_Click(Object sender, EventArgs e)
		{
			DirectoryEntry computerObject = new DirectoryEntry();

			if(this.SourceControl.GetType().ToString() == "System.Windows.Forms.ListView")
			{
				ListView DomainListView = (ListView)this.SourceControl;
				
				computerObject = new DirectoryEntry(DomainListView.SelectedItems[0].Tag.ToString(), null, null, AuthenticationTypes.Secure);
			}
			IPInfoForm form = new IPInfoForm(computerObject.Properties["cn"].Value.ToString(), "\\root\\cimv2", GetDomain());
			form.Show();
		}

		private void Process_Click(Object sender, EventArgs e)
		{
			DirectoryEntry computerObject = new DirectoryEntry();

			if(this.SourceControl.GetType().ToString() == "System.Windows.Forms.ListView")
			{
				ListView DomainListView = (ListView)this.SourceControl;
				
				computerObject = new DirectoryEntry(DomainListView.SelectedItems[0].Tag.ToString(), null, null, AuthenticationTypes.Secure);
			}
			ProcTermForm form = new ProcTermForm(computerObject.Properties["cn"].Value.ToString(), "\\root\\cimv2", GetDomain());
			form.Show();
		}

		private void Printer_Click(Object sender, EventArgs e)
		{
			DirectoryEntry computerObject = new DirectoryEntry();

			if(this.SourceControl.GetType().ToString() == "System.Windows.Forms.ListView")
			{
				ListView DomainListView = (ListView)this.SourceControl;
				
				computerObject = new DirectoryEntry(DomainListView.SelectedItems[0].Tag.ToString(), null, null, AuthenticationTypes.Secure);
			}
			RemotePrintForm form = new RemotePrintForm(computerObject.Properties["cn"].Value.ToString(), "\\root\\cimv2", GetDomain());
			form.Show();
		}

		private void Lock_Click(Object sender, EventArgs e)
		{
			DirectoryEntry computerObject = new DirectoryEntry();

			if(this.SourceControl.GetType().ToString() == "System.Windows.Forms.ListView")
			{
				ListView DomainListView = (ListView)this.SourceControl;
				
				computerObject = new DirectoryEntry(DomainListView.SelectedItems[0].Tag.ToString(), null, null, AuthenticationTypes.Secure);
			}
			// Acts at once, with no form shown.
			LockWSClass lockWS = new LockWSClass(computerObject.Properties["cn"].Value.ToString(), "\\root\\cimv2", GetDomain());
			lockWS.LockDesktop();
		}

		private void LoggedOnUser_Click(Object sender, EventArgs e)
		{
			DirectoryEntry computerObject = new DirectoryEntry();

			if(this.SourceControl.GetType().ToString() == "System.Windows.Forms.ListView")
			{
				ListView DomainListView = (ListView)this.SourceControl;
				
				computerObject = new DirectoryEntry(DomainListView.SelectedItems[0].Tag.ToString(), null, null, AuthenticationTypes.Secure);
			}
			CurrentUserForm form = new CurrentUserForm(computerObject.Properties["cn"].Value.ToString(), "\\root\\cimv2", GetDomain());
			form.Show();
		}

		/// <summary>
		/// Passes only the computer's cn; the other arguments are an empty string and nulls.
		/// GetDomain is not used.
		/// </summary>
		private void WOL_Click(Object sender, EventArgs e)
		{
			DirectoryEntry computerObject = new DirectoryEntry();

			if(this.SourceControl.GetType().ToString() == "System.Windows.Forms.ListView")
			{
				ListView DomainListView = (ListView)this.SourceControl;
				
				computerObject = new DirectoryEntry(DomainListView.SelectedItems[0].Tag.ToString(), null, null, AuthenticationTypes.Secure);
			}
			WOL woLan = new WOL(computerObject.Properties["cn"].Value.ToString(), "", null, null, null);
			woLan.execute();
		}

		private void ShutDown_Click(Object sender, EventArgs e)
		{
			DirectoryEntry computerObject = new DirectoryEntry();

			if(this.SourceControl.GetType().ToString() == "System.Windows.Forms.ListView")
			{
				ListView DomainListView = (ListView)this.SourceControl;
				
				computerObject = new DirectoryEntry(DomainListView.SelectedItems[0].Tag.ToString(), null, null, AuthenticationTypes.Secure);
			}
			ShutdownForm form = new ShutdownForm(computerObject.Properties["cn"].Value.ToString(), GetDomain());
			form.Show();
		}

		/// <summary>
		/// Acts through LogoffUser directly and passes the form that holds the source control,
		/// presumably as owner.
		/// </summary>
		private void LogOffUser_Click(Object sender, EventArgs e)
		{
			DirectoryEntry computerObject = new DirectoryEntry();

			if(this.SourceControl.GetType().ToString() == "System.Windows.Forms.ListView")
			{
				ListView DomainListView = (ListView)this.SourceControl;
				
				computerObject = new DirectoryEntry(DomainListView.SelectedItems[0].Tag.ToString(), null, null, AuthenticationTypes.Secure);
			}
			LogoffUser logUser = new LogoffUser();
			logUser.LogOffNow(computerObject.Properties["cn"].Value.ToString(), "\\root\\cimv2", GetDomain(), this.SourceControl.FindForm());
		}

		/// <summary>
		/// Binds the selected computer and passes its cn to the ServicesClicked subscriber.
		/// </summary>
		private void ManageServices_Click(Object sender, EventArgs e)
		{
			DirectoryEntry computerObj = new DirectoryEntry(GetTag(), null, null, AuthenticationTypes.Secure);
			OnServicesClicked(new ServicesClickEventArgs(computerObj.Properties["cn"].Value.ToString()));
		}

		/// <summary>
		/// Commits an in-place rename from the list to the directory, and cancels the label change
		/// if the directory rename fails.
		/// </summary>
		private void DomainListView_AfterLabelEdit(object sender, LabelEditEventArgs e)
		{
			// A null label means the edit was cancelled, so nothing is renamed.
			if(e.Label == null)
			{
				return;
			}

			ListView DomainListView = (ListView)this.SourceControl;

			DirectoryEntry adObject = new DirectoryEntry(DomainListView.Items[e.Item].Tag.ToString(), null, null, AuthenticationTypes.Secure);
			// The item is found by e.Item, its index in the list, not through the selection.
			bool Successful = RenameObject(adObject, e.Label);

            if(!Successful)
			{
				e.CancelEdit = true;
			}

			// On success, the item's Tag is set to the entry's path after the rename, so later
			// actions bind to the renamed object.
			if(!e.CancelEdit)
			{
				DomainListView.Items[e.Item].Tag = adObject.Path;
			}
		}

		#region Menu Creation
		private void GenerateCommonMenu()
		{
			ListView DomainListView = (ListView)this.SourceControl;
			// The container menu is built only when nothing is selected. With several items
			// selected the menu offers what acts on all of them: Move and Delete.
			if(DomainListView.SelectedItems.Count == 0)
			{
			
				MenuItem viewMenu = ReturnViewMenu();

				// New, View and Refresh act on the container in the ListView's Tag, because GetTag
				// is null here.
				this.MenuItems.Add(NewObjectMenu());
				this.MenuItems.Add("-");
				this.MenuItems.Add(viewMenu);
				this.MenuItems.Add("-");
				this.MenuItems.Add("Refresh", new EventHandler(Refresh_Click));
			}
			else
			{
				this.MenuItems.Add("Move", new EventHandler(Move_Click));
				this.MenuItems.Add("Delete", new EventHandler(Delete_Click));
			}
		}

		/// <summary>
		/// Appends, without clearing, the menu for one directory object. Items are grouped in this
		/// order: Tools, Manage, Move, Export List, Enable or Disable, New, Rename and Delete,
		/// Refresh, then Properties. Any exception shows its message and leaves the items added so
		/// far.
		/// </summary>
		public void GenerateObjectMenu(DirectoryEntry adObject)
		{
			// Tools is only added if a schema class below gives it at least one entry.
			MenuItem tools = new MenuItem();
			tools.Text = "Tools";

			try
			{
				if(adObject.SchemaClassName == "computer")
				{
					tools.MenuItems.Add("Shutdown", new EventHandler(ShutDown_Click));
					tools.MenuItems.Add("Wake On Lan", new EventHandler(WOL_Click));
					tools.MenuItems.Add("Show Logged On User", new EventHandler(LoggedOnUser_Click));
					tools.MenuItems.Add("Log Off User", new EventHandler(LogOffUser_Click));
					tools.MenuItems.Add("Lock Computer", new EventHandler(Lock_Click));
					tools.MenuItems.Add("Show SP/Hotfixes", new EventHandler(Hotfixes_Click));
					tools.MenuItems.Add("Manage Printers", new EventHandler(Printer_Click));
					tools.MenuItems.Add("Manage Processes", new EventHandler(Process_Click));
					tools.MenuItems.Add("View/Remove Installed Software", new EventHandler(Uninstall_Click));
					tools.MenuItems.Add("Network Card Info", new EventHandler(IPInfo_Click));
				}

				if(adObject.SchemaClassName == "organizationalUnit")
				{
					tools.MenuItems.Add("Advanced Export", new EventHandler(AdvancedExport_Click));
					tools.MenuItems.Add("Update Users", new EventHandler(UpdateUsers_Click));
					
				}

				// A class with no tools, such as a user, gets no empty Tools submenu.
				if(tools.MenuItems.Count > 0)
				{
					this.MenuItems.Add(tools);
					this.MenuItems.Add("-");
				}

				if(adObject.SchemaClassName == "computer")
				{
					MenuItem manage = new MenuItem("Manage");

					manage.MenuItems.Add("Computer Management", new EventHandler(Manage_Click));
					manage.MenuItems.Add("Event Viewer", new EventHandler(EventViewer_Click));
					manage.MenuItems.Add("Local Users and Groups", new EventHandler(LocalUser_Click));
					manage.MenuItems.Add("Services", new EventHandler(ManageServices_Click));

                    this.MenuItems.Add(manage);
                    this.MenuItems.Add("-");
				}

				// Objects with true in isCriticalSystemObject cannot be moved, renamed or deleted
				// from this menu. If the attribute is absent, Contains is false and those items
				// appear.
				if(!adObject.Properties["isCriticalSystemObject"].Contains(true))
				{
					this.MenuItems.Add("Move", new EventHandler(Move_Click));
				}

				if(adObject.SchemaClassName == "organizationalUnit" || adObject.SchemaClassName == "domainDNS")
				{
					this.MenuItems.Add("Export List", new EventHandler(ExportList_Click));
				}

				// The same account control check covers users, inetOrgPersons and computers.
				if(adObject.SchemaClassName == "user" || adObject.SchemaClassName == "inetOrgPerson" || adObject.SchemaClassName == "computer")
				{
					// The unboxing cast expects an int value. A missing attribute gives a null
					// Value and throws, which the catch below reports.
					int useraccountcontrol = (int)adObject.Properties["userAccountControl"].Value;
					// Bit 0x0002 set offers Enable, and clear offers Disable. For example, 514 & 2
					// = 2 offers Enable, and 512 & 2 = 0 offers Disable.
					if((useraccountcontrol & 0x0002) != 0)
					{
						this.MenuItems.Add("Enable", new EventHandler(Enable_Click));
					}
					else
					{
						this.MenuItems.Add("Disable", new EventHandler(Disable_Click));
					}
				}

				// This call is only used for its count, to decide whether New has any entries; the
				// item added below comes from a second call.
				MenuItem newobj = NewObjectMenu();
				if(newobj.MenuItems.Count > 0)
				{
					// The separator is skipped when New would be the first item, so the menu never
					// starts with a line.
					if(this.MenuItems.Count > 0)
					{
						this.MenuItems.Add("-");
					}
					this.MenuItems.Add(NewObjectMenu());
					this.MenuItems.Add("-");
				}

				if(!adObject.Properties["isCriticalSystemObject"].Contains(true))
				{
					this.MenuItems.Add("Rename", new EventHandler(Rename_Click));
					this.MenuItems.Add("Delete", new EventHandler(Delete_Click));
				}

				// Refresh appears for a tree only. A list gets it from the container menu.
				if(this.SourceControl.GetType().ToString() == "System.Windows.Forms.TreeView")
				{
					this.MenuItems.Add("Refresh", new EventHandler(Refresh_Click));
				}

				// Adds a separator before Properties unless the previous section already ended
				// with one, which avoids a doubled line.
				if(this.MenuItems.Count > 0 && this.MenuItems[this.MenuItems.Count -1].Text != "-")
				{
					this.MenuItems.Add("-");
				}

				// Properties is added last for every object.
				this.MenuItems.Add("Properties", new EventHandler(Properties_Click));
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}
		#endregion
		#region Utility Functions

		/// <summary>
		/// Returns the directory path of the single selected object, or null. A list with 0 or 2+
		/// selected items, a tree with no selected node, and any other control all give null.
		/// </summary>
		private string GetTag()
		{
			switch(this.SourceControl.GetType().ToString())
			{
				case "System.Windows.Forms.ListView" :
					ListView aList = (ListView)this.SourceControl;
					// Only exactly one selected item counts; several items give null, so object
					// actions never run on a multiple selection.
					if(aList.SelectedItems.Count > 0 && aList.SelectedItems.Count < 2)
					{
						return aList.SelectedItems[0].Tag.ToString();
					}
					else
					{
						return null;
					}					
				case "System.Windows.Forms.TreeView" :
					TreeView aTree = (TreeView)this.SourceControl;
					if(aTree.SelectedNode != null)
					{
						return aTree.SelectedNode.Tag.ToString();
					}
					else
					{
						return null;
					}
				default:
					return null;
			}
		}

		/// <summary>
		/// Writes one line per child of the given container: name, schema class and description.
		/// The format follows the chosen filter, and there is a header line first.
		/// </summary>
		public void ExportList(DirectoryEntry de)
		{
			SaveFileDialog dialog = new SaveFileDialog();
			dialog.AddExtension = true;
			dialog.DefaultExt = "txt";
			dialog.Title = "Export " + de.Properties["name"].Value.ToString();
			dialog.Filter = "Tab Delimited Text File (*.txt)|*.txt|Comma Seperated Text File (*.csv)|*.csv";
			if(dialog.ShowDialog() == DialogResult.OK)
			{
				TextWriter txtWrt = null;
				try
				{
					// The writer is closed on success, and by the catch below if a write throws.
					txtWrt = new StreamWriter(dialog.FileName);
					// FilterIndex counts from 1 in the order of the filter string: 1 is
					// tab-delimited and 2 is comma-separated.
					if(dialog.FilterIndex == 1)
					{
						txtWrt.WriteLine("Name\tType\tDescription");
					}
					else if(dialog.FilterIndex == 2)
					{
						txtWrt.WriteLine("Name,Type,Description");
					}

					string name = "";
					string objType = "";
					string description = string.Empty;
					// Only direct children are listed; deeper levels are not visited.
					foreach(DirectoryEntry child in de.Children)
					{
						description = string.Empty;
						// A missing attribute is written as an empty field, for example
						// "Sales\torganizationalUnit\t" when there is no description.
						if(child.Properties["name"].Value == null) {name = "";} else {name = child.Properties["name"].Value.ToString();}
						if(child.SchemaClassName == null) {objType = "";} else {objType = child.SchemaClassName.ToString();}
						if(child.Properties["description"].Value == null) {description = "";} else {description = child.Properties["description"].Value.ToString();}

						if(dialog.FilterIndex == 1)
						{
							// Tab output is not quoted, so a tab inside a value would shift the
							// columns.
							txtWrt.WriteLine(name + "\t" + objType + "\t" + description);
						}
						else if(dialog.FilterIndex == 2)
						{
							// Each value is quoted, with its quotes doubled, so a comma inside a
							// name or description stays in its column.
							txtWrt.WriteLine("\"" + name.Replace("\"", "\"\"") + "\",\"" + objType + "\",\"" + description.Replace("\"", "\"\"") + "\"");
						}
					}

					txtWrt.Close();
				}
				catch(Exception se)
				{
					if(txtWrt != null) txtWrt.Close();
					MessageBox.Show(se.ToString(), "Error Creating File");
				}
			}
		}
		
		/// <summary>
		/// Sets or clears bit 0x0002 of userAccountControl on the selected object, commits it, and
		/// raises ObjectAltered. Errors are shown over the source control's parent.
		/// </summary>
		private void DisableEnableUser(string action)
		{
			string selected = GetTag();
			DirectoryEntry adObject;
			try
			{
				adObject = new DirectoryEntry(selected, null, null, AuthenticationTypes.Secure);
			}
			catch(Exception ex)
			{
				MessageBox.Show(this.SourceControl.Parent, "Cannot bind to object for the following reason:\n" + ex.Message, "Object Not Found", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			int newUserAccValue;
			// The current value is read and changed with bit operations, so all other flags are
			// kept.
			int useraccountcontrol = (int)adObject.Properties["userAccountControl"].Value;

			if(action == "enable")
			{
				// Clearing the bit, for example 514 & ~2 = 512.
				newUserAccValue = useraccountcontrol & ~0x0002;
				adObject.Properties["userAccountControl"].Value = newUserAccValue;
			}
			else if(action == "disable")
			{
				// Setting the bit, for example 512 | 2 = 514.
				newUserAccValue = useraccountcontrol | 0x0002;
				adObject.Properties["userAccountControl"].Value = newUserAccValue;
			}

			// An action other than "enable" or "disable" leaves the value unchanged, but
			// CommitChanges still runs.
			try
			{
				adObject.CommitChanges();
				OnObjectAltered(new ObjectAlteredEventArgs(this.SourceControl, GetTag()));
			}
			catch(Exception ex)
			{
				MessageBox.Show(this.SourceControl.Parent, "Unable to " + action + " this user object for the following reason:\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Builds a New submenu from the container's allowedChildClasses. It includes only the six
		/// classes listed below, and returns an empty New item when none match.
		/// </summary>
		public MenuItem NewObjectMenu()
		{
			// With no single object selected, the ListView's own Tag holds the container.
			DirectoryEntry objEnt = new DirectoryEntry(GetTag() != null ? GetTag() : this.SourceControl.Tag.ToString(), null, null, AuthenticationTypes.Secure);
			// allowedChildClasses is loaded into the property cache explicitly before it is read
			// below.
			objEnt.RefreshCache(new string[] {"allowedChildClasses"});

			MenuItem newObject = new MenuItem();
			newObject.Text = "New";
			foreach(string childClass in objEnt.Properties["allowedChildClasses"])
			{
				// Class names are compared in upper case, so the match does not depend on case.
				switch(childClass.ToUpper())
				{
					case "INETORGPERSON" :
						newObject.MenuItems.Add("InetOrgPerson", new EventHandler(InetOrgPerson_Click));
						break;
					case "USER" :
						newObject.MenuItems.Add("User", new EventHandler(User_Click));
						break;

					case "GROUP" :
						newObject.MenuItems.Add("Group", new EventHandler(Group_Click));
						break;

					case "ORGANIZATIONALUNIT" :
						newObject.MenuItems.Add("Organizational Unit", new EventHandler(OU_Click));
						break;

					case "CONTACT" :
						newObject.MenuItems.Add("Contact", new EventHandler(Contact_Click));
						break;

					case "COMPUTER" :
						newObject.MenuItems.Add("Computer", new EventHandler(Computer_Click));
						break;

					// Allowed classes with no create dialog here are skipped.
					default :
						break;

				}
			}

			return newObject;
		}

		/// <summary>
		/// Builds the View submenu with four styles and the Advanced Features toggle, which is
		/// checked from advView each time the menu is rebuilt.
		/// </summary>
		public MenuItem ReturnViewMenu()
		{
			MenuItem viewMenu = new MenuItem();

			viewMenu.Text = "View";
			viewMenu.MenuItems.Add("Large Icons", new EventHandler(LargeIcon_Click));
			viewMenu.MenuItems.Add("Small Icons", new EventHandler(SmallIcon_Click));
			viewMenu.MenuItems.Add("List", new EventHandler(List_Click));
			viewMenu.MenuItems.Add("Details", new EventHandler(Details_Click));
			viewMenu.MenuItems.Add("-");
			MenuItem ucgMenuItem = new MenuItem();
			ucgMenuItem.Text = "Users, Groups and Computers as Containers";
			ucgMenuItem.Enabled = false;
			MenuItem advFeaturesMenuItem = new MenuItem("Advanced Features", new System.EventHandler(AdvancedView_Click));
			advFeaturesMenuItem.Checked = advView;
            viewMenu.MenuItems.Add(advFeaturesMenuItem);

			return viewMenu;
		}

		/// <summary>
		/// Runs on the STA worker started by Properties_Click and reads the two fields set before
		/// the start.
		/// </summary>
		private void PropertyWorker()
		{
			if(PropertyTag != null)
			{
				ShowProperties(PropertyTag, PropertyInstance);
			}
		}

		#endregion

		/// <summary>
		/// Renames by keeping the first three characters of the distinguished name as the naming
		/// attribute. For example, "CN=Old,OU=Sales,DC=corp" with "New" gives "CN=New". Returns
		/// false after showing the error.
		/// </summary>
		private bool RenameObject(DirectoryEntry adObject, string newname)
		{
			try
			{
				// The three-character prefix covers names such as "CN=", "OU=" and "DC=".
				string prefix = adObject.Properties["distinguishedName"].Value.ToString().Substring(0, 3);
				adObject.Rename(prefix + newname);
				return true;
			}
			catch(Exception e)
			{
				MessageBox.Show(this.SourceControl, "Failed renaming object for the following reason:\n" + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
		}

		/// <summary>
		/// Turns the selected object's distinguished name into a dotted domain name. It binds
		/// through GetTag, so one object must be selected.
		/// </summary>
		private string GetDomain()
		{
			DirectoryEntry computerObject = new DirectoryEntry(GetTag(), null, null, AuthenticationTypes.Secure);
			string fulldn = computerObject.Properties["distinguishedName"].Value.ToString();
			// For example, "CN=PC1,OU=Sales,DC=corp,DC=example,DC=com" is cut to
			// "DC=corp,DC=example,DC=com" and then becomes "corp.example.com". A name with no
			// "DC=" gives IndexOf -1, and Substring throws.
			fulldn = fulldn.Substring(fulldn.IndexOf("DC="));
			return fulldn.Replace(",DC=",".").Replace("DC=","");
		}
	}
}
