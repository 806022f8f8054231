/*
 * Provides the main toolbar, whose buttons create users, groups and organizational units in the
 * container at Path, delete the selected directory objects, refresh, and step back or forward
 * through history. Each button is identified by its string Tag, which TopToolBar_ButtonClick
 * dispatches on and both enable methods search for. Creation and deletion act on the directory
 * directly and then raise RefreshClicked, while the history buttons only raise HistoryClicked with
 * a direction. The host must set Path, adView and adTree, and must call the two enable methods to
 * keep button states in step with the selection and history.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.DirectoryServices;
using TelraLin.ImgLib;

namespace TelraLin.Menus
{
	public class TopToolBar : ToolBar
	{
		#region Delegates/Events
			public event HistoryClickedHandler HistoryClicked;
			protected virtual void OnHistoryClicked(HistoryClickEventArgs e) 
			{
				if (HistoryClicked != null) 
				{
					HistoryClicked(this, e);
				}
			}
			public event RefreshClickedHandler RefreshClicked;
			protected virtual void OnRefreshClicked(EventArgs e) 
			{
				if (RefreshClicked != null) 
				{
					RefreshClicked(this, e);
				}
			}
		#endregion

		#region Member Variables
			/// <summary>
			/// Directory path of the container that the create buttons act on. DeleteClick moves it
			/// to the parent of a node deleted from the tree.
			/// </summary>
			private string Path_;
		#endregion

		#region Properties
			public string Path
			{
				get{ return Path_; }
				set{ Path_ = value; }
			}

			public ListView adView
			{
				set{ adView_ = value; }
			}
			private ListView adView_;
			public TreeView adTree
			{
				set{ adTree_ = value; }
			}
			private TreeView adTree_;
		#endregion

		#region Constructors/Destructors
			public TopToolBar()
			{
				// Each button's ImageIndex is looked up by name in the list returned by
				// frmMainImages.
				ImageList = ImageLibrary.frmMainImages();
				// The toolbar does not take the focus, so Delete still sees the list's or tree's.
				SetStyle(ControlStyles.Selectable, false);
				ButtonClick += new ToolBarButtonClickEventHandler(this.TopToolBar_ButtonClick);

				// The Tag strings are the keys matched in TopToolBar_ButtonClick,
				// DisableEnableButtons and DisableEnableHistoryButtons, so renaming one means
				// changing all three.
				ToolBarButton newUser = new ToolBarButton();
				newUser.Tag = "newuser";
			 	newUser.ToolTipText = "Create new user in the selected container";
				newUser.ImageIndex = ImageLibrary.ImageIndex("adduser",ImageLibrary.frmMainImages());
				Buttons.Add(newUser);

				ToolBarButton newGroup = new ToolBarButton();
				newGroup.Tag = "newgroup";
			 	newGroup.ToolTipText = "Create new group in the selected container";
				newGroup.ImageIndex = ImageLibrary.ImageIndex("addgroup",ImageLibrary.frmMainImages());
				Buttons.Add(newGroup);

				ToolBarButton newOu = new ToolBarButton();
				newOu.Tag = "newou";
			 	newOu.ToolTipText = "Create new ou in the selected container";
				newOu.ImageIndex = ImageLibrary.ImageIndex("organizationalUnit",ImageLibrary.frmMainImages());
				Buttons.Add(newOu);

				ToolBarButton delButton = new ToolBarButton();
				delButton.Tag = "delete";
				delButton.ToolTipText = "Delete selected objects";
				delButton.ImageIndex = ImageLibrary.ImageIndex("delete",ImageLibrary.frmMainImages());
				Buttons.Add(delButton);

				// The separator also gets a Tag, because the enable methods call Tag.ToString() on
				// every button, and a null Tag would throw there.
				ToolBarButton spacer = new ToolBarButton();
				spacer.Tag = "spacer";
				spacer.Style = ToolBarButtonStyle.Separator;
				Buttons.Add(spacer);

				ToolBarButton refreshButton = new ToolBarButton();
				refreshButton.Tag = "refresh";
				refreshButton.ToolTipText = "Refresh Currently Selected Node";
				refreshButton.ImageIndex = ImageLibrary.ImageIndex("refresh",ImageLibrary.frmMainImages());
				Buttons.Add(refreshButton);

				ToolBarButton backButton = new ToolBarButton();
				backButton.Tag = "back";
				backButton.ToolTipText = "Go Back";
				backButton.ImageIndex = ImageLibrary.ImageIndex("back",ImageLibrary.frmMainImages());
				// Back and forward start disabled until DisableEnableHistoryButtons sets them from
				// the history.
				backButton.Enabled = false;
				Buttons.Add(backButton);

				ToolBarButton forwardButton = new ToolBarButton();
				forwardButton.Tag = "forward";
				forwardButton.ToolTipText = "Go Forward";
				forwardButton.ImageIndex = ImageLibrary.ImageIndex("forward",ImageLibrary.frmMainImages());
				forwardButton.Enabled = false;
				Buttons.Add(forwardButton);
			}
		#endregion

		#region Services
			/// <summary>
			/// Opens a modal dialog bound to the container at Path_, and refreshes only when the
			/// dialog returns OK; GroupClick and OUClick follow the same pattern.
			/// </summary>
			private void UserClick()
			{
				AddUser frmAddUser = new AddUser(new DirectoryEntry(Path_,null,null,AuthenticationTypes.Secure));
				frmAddUser.Text = "New Object - User";
				if ( frmAddUser.ShowDialog() == DialogResult.OK )
				{
					RefreshClick();
				}
			}

			private void GroupClick()
			{
				AddGroupDialog frmAddGroup = new AddGroupDialog(new DirectoryEntry(Path_,null,null,AuthenticationTypes.Secure));
				if ( frmAddGroup.ShowDialog() == DialogResult.OK )
				{
					RefreshClick();
				}
			}
			private void OUClick()
			{
				AddOuDialog frmAddOu = new AddOuDialog(new DirectoryEntry(Path_,null,null,AuthenticationTypes.Secure));
				if ( frmAddOu.ShowDialog() == DialogResult.OK )
				{
					RefreshClick();
				}
			}
			private void RefreshClick()
			{
				OnRefreshClicked(new System.EventArgs());
			}
			/// <summary>
			/// In the list, each selected item's subtree is deleted, with a refresh after each one;
			/// a failure shows a message and the loop goes on with the remaining items. In the
			/// tree, Path_ and the selection move to the parent before RefreshClick, so anything
			/// reading Path or the selection during RefreshClicked sees the parent rather than the
			/// deleted node.
			/// </summary>
			private void DeleteClick()
			{
				if ( adView_.Focused )
				{
					foreach ( ListViewItem lvi in adView_.SelectedItems )
					{
						try
						{
							DirectoryEntry deEntry = new DirectoryEntry(lvi.Tag.ToString(),null,null,AuthenticationTypes.Secure);
							deEntry.DeleteTree();
							RefreshClick();
						}
						catch(Exception ex)
						{
							MessageBox.Show(this.Parent,"Failed deleting object(s) for the following reason:\n" + ex.Message, "Delete Failed",MessageBoxButtons.OK,MessageBoxIcon.Stop);
						}
					}
				}
				if ( adTree_.Focused )
				{
					try
					{
						DirectoryEntry deEntry = new DirectoryEntry(adTree_.SelectedNode.Tag.ToString(),null,null,AuthenticationTypes.Secure);
						deEntry.DeleteTree();
						Path_ = deEntry.Parent.Path;
						TreeNode tNode = adTree_.SelectedNode.Parent;
						adTree_.SelectedNode = tNode;
						adTree_.Select();
						RefreshClick();
					}
					catch(Exception ex)
					{
						MessageBox.Show(this.Parent,"Failed deleting object(s) for the following reason:\n" + ex.Message, "Delete Failed",MessageBoxButtons.OK,MessageBoxIcon.Stop);
					}
				}
			}
			
			/// <summary>
			/// Disables Delete for objects whose isCriticalSystemObject contains true. Each create
			/// button is enabled only when allowedChildClasses lists its class. That attribute is
			/// constructed by the directory, so RefreshCache must request it before it can be read.
			/// Refresh, back, forward and the separator are left unchanged.
			/// </summary>
			public void DisableEnableButtons(DirectoryEntry clickedEntry)
			{
				foreach (ToolBarButton button in Buttons)
				{
					if(clickedEntry.Properties["isCriticalSystemObject"].Contains(true))
					{
						if(button.Tag.ToString() == "delete")
						{
							button.Enabled = false;
						}
					}
					else
					{
						if(button.Tag.ToString() == "delete")
						{
							button.Enabled = true;
						}
					}
					clickedEntry.RefreshCache(new string[]{"allowedChildClasses"});
					if(!clickedEntry.Properties["allowedChildClasses"].Contains("user"))
					{
						if(button.Tag.ToString() == "newuser")
						{
							button.Enabled = false;
						}
					}
					else
					{
						if(button.Tag.ToString() == "newuser")
						{
							button.Enabled = true;
						}
					}
					if(!clickedEntry.Properties["allowedChildClasses"].Contains("group"))
					{
						if(button.Tag.ToString() == "newgroup")
						{
							button.Enabled = false;
						}
					}
					else
					{
						if(button.Tag.ToString() == "newgroup")
						{
							button.Enabled = true;
						}
					}
					if(!clickedEntry.Properties["allowedChildClasses"].Contains("organizationalUnit"))
					{
						if(button.Tag.ToString() == "newou")
						{
							button.Enabled = false;
						}
					}
					else
					{
						if(button.Tag.ToString() == "newou")
						{
							button.Enabled = true;
						}
					}
				}
			}
			
			/// <summary>
			/// Finds the buttons by Tag, with placeholder buttons in case a tag is missing. For
			/// example, with 3 entries, index 0 enables only forward, index 2 enables only back,
			/// and index 1 enables both; a single entry disables both.
			/// </summary>
			public void DisableEnableHistoryButtons(ArrayList TreeHistory, int TreeHistoryIndex)
			{
				ToolBarButton forwardButton = new ToolBarButton();
				ToolBarButton backButton = new ToolBarButton();
				foreach (ToolBarButton button in Buttons)
				{
					if(button.Tag.ToString() == "forward")
					{
						forwardButton = button;
					}
					if(button.Tag.ToString() == "back"){
						backButton = button;
					}
				}
				if( TreeHistory.Count > 1 && TreeHistoryIndex > 0 )
				{
					backButton.Enabled = true;
				}
				else
				{
					backButton.Enabled = false;
				}
				
				if( TreeHistory.Count > 1 && TreeHistoryIndex < TreeHistory.Count-1 )
				{
					forwardButton.Enabled = true;
				}
				else
				{
					forwardButton.Enabled = false;
				}
			}

			/// <summary>
			/// Tags with no case, such as the separator's, do nothing; back raises HistoryClicked
			/// with Forward false and forward with Forward true.
			/// </summary>
			private void TopToolBar_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
			{
				switch(e.Button.Tag.ToString())
				{
					case "back":
						OnHistoryClicked(new HistoryClickEventArgs(this,false));
						break;
					case "forward":
						OnHistoryClicked(new HistoryClickEventArgs(this,true));
						break;
					case "newuser":
						UserClick();
						break;
					case "newgroup":
						GroupClick();
						break;
					case "newou":
						OUClick();
						break;
					case "refresh":
						RefreshClick();
						break;
					case "delete":
						DeleteClick();
						break;
				}
			}
		#endregion
	}
	
	public class HistoryClickEventArgs : System.EventArgs
	{
		private bool WhichWay;
		public bool Forward
		{
			get{ return WhichWay; }
		}
		
		/// <summary>
		/// Only the direction is kept; the Control argument is not stored.
		/// </summary>
		public HistoryClickEventArgs(System.Object Control, bool Forward)
		{
			this.WhichWay = Forward;
		}
	}
}
