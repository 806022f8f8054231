/*
 * Drives the main window against a live directory, through the same handlers that user input
 * reaches. The constructor deletes and recreates OU=Main Tests with a child OU and a contact,
 * opens the form and picks out its tree, list and toolbar. Dispose closes every open form and
 * deletes the OU again. Tests call protected members by reflection and check both the directory
 * and what the window shows. Containers such as Staff and Lab must already exist.
 */
using System;
using System.Drawing;
using System.DirectoryServices;
using System.Reflection;
using System.Windows.Forms;
using TelraLin.Menus;
using TelraLin.Views;
using Xunit;

namespace TelraLin.Tests
{
	/// <summary>
	/// frmMain as Main starts it. Objects made here live under OU=Main Tests.
	/// </summary>
	public class MainFormTests : IDisposable
	{
		const string Dom = "DC=corp,DC=example,DC=com";
		const string Box = "OU=Main Tests," + Dom;
		frmMain form;
		TreeView tree;
		DomainListView view;
		TopToolBar bar;

		public MainFormTests()
		{
			// Deleting first removes objects left by a run that stopped before Dispose.
			Drop();
			DirectoryEntry box = new DirectoryEntry("LDAP://" + Dom).Children.Add("OU=Main Tests", "organizationalUnit");
			box.CommitChanges();
			new DirectoryEntry("LDAP://" + Box).Children.Add("OU=Main Rename", "organizationalUnit").CommitChanges();
			new DirectoryEntry("LDAP://" + Box).Children.Add("CN=Main Contact", "contact").CommitChanges();
			form = new frmMain();
			form.Show();
			// Only the form's direct children are searched, so a control nested in a panel would
			// leave its field null.
			foreach (Control c in form.Controls)
			{
				if (c is TreeView) tree = (TreeView)c;
				if (c is DomainListView) view = (DomainListView)c;
				if (c is TopToolBar) bar = (TopToolBar)c;
			}
		}

		public void Dispose()
		{
			System.Collections.ArrayList open = new System.Collections.ArrayList();
			// The forms are copied out first because closing a form removes it from OpenForms, and
			// that would break an enumeration still in progress.
			foreach (Form f in Application.OpenForms) open.Add(f);
			foreach (Form f in open) f.Close();
			Drop();
		}

		static void Drop()
		{
			// DeleteTree removes the OU with everything below it; failures such as a missing OU
			// are ignored.
			try { new DirectoryEntry("LDAP://" + Box).DeleteTree(); }
			catch (Exception) { }
		}

		static bool Exists(string dn)
		{
			// Reading a property binds to the object, and that throws when the DN does not exist,
			// so a missing object reads as false.
			try { return new DirectoryEntry("LDAP://" + dn).Properties["name"].Value != null; }
			catch (Exception) { return false; }
		}

		static object Call(object o, string name, object arg)
		{
			// Calls a non-public instance method by name with one argument, so protected event
			// raisers run as if the control had raised them.
			return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, new object[] { arg });
		}

		static TreeNode Node(TreeNodeCollection nodes, string text)
		{
			foreach (TreeNode n in nodes) if (n.Text == text) return n;
			return null;
		}

		TreeNode Select(string text)
		{
			// Looks only under the domain root. Setting SelectedNode runs the form's selection
			// handling, which fills the list and the history. A text that is not found selects
			// nothing.
			tree.SelectedNode = Node(tree.Nodes[0].Nodes, text);
			return tree.SelectedNode;
		}

		string Items()
		{
			string s = "";
			// Each text ends in a bar, so Contains("Staff|") cannot match a longer name that
			// starts with Staff; an empty list gives "".
			foreach (ListViewItem i in view.LView.Items) s += i.Text + "|";
			return s;
		}

		void Press(string tag)
		{
			foreach (ToolBarButton b in bar.Buttons)
				if (tag.Equals(b.Tag)) Call(bar, "OnButtonClick", new ToolBarButtonClickEventArgs(b));
		}

		// Pops the context menu of the tree or the list as Mono does, and returns it.
		static ContextMenu Pop(Control source)
		{
			ContextMenu menu = source.ContextMenu;
			// Setting the source control tells the popup handler whether the tree or the list
			// asked; raising Popup then lets that handler fill in the items.
			typeof(ContextMenu).GetField("src_control", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(menu, source);
			Call(menu, "OnPopup", EventArgs.Empty);
			return menu;
		}

		static MenuItem Item(Menu menu, string text)
		{
			foreach (MenuItem m in menu.MenuItems) if (m.Text == text) return m;
			return null;
		}

		// Move on the menu, answered by choosing the node of that text under Main Tests.
		static void Move(ContextMenu menu, string target)
		{
			using (new DialogAnswerer("OK", delegate(Form f)
			{
				TreeView t = (TreeView)f.Controls.Find("treeContainers", true)[0];
				foreach (TreeNode n in t.Nodes[0].Nodes)
					if (n.Text == "Main Tests")
					{
						n.Expand();
						t.SelectedNode = target == n.Text ? n : Node(n.Nodes, target);
					}
			}))
				Item(menu, "Move").PerformClick();
		}

		[Fact]
		public void StartShowsDomainAndSelectionFillsListAndHistory()
		{
			Assert.Equal("corp.example.com", tree.Nodes[0].Text);
			Assert.NotNull(Node(tree.Nodes[0].Nodes, "Lab"));
			Assert.Null(Node(tree.Nodes[0].Nodes, "System"));
			Select("Staff");
			Assert.Contains("Alice Smith|", Items());
			Assert.Contains("Bob Jones|", Items());
			// After a single selection there is history to go back to but none forward: button 6
			// is enabled and button 7 is not.
			Assert.True(bar.Buttons[6].Enabled);
			Assert.False(bar.Buttons[7].Enabled);
			// Help > About shows the version without the commit hash.
			Assert.Equal("1.0.0", ((AssemblyInformationalVersionAttribute)typeof(frmMain).Assembly.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false)[0]).InformationalVersion);
		}

		[Fact]
		public void AdvancedFeaturesSelectsRootAndBackFindsTheReloadedNode()
		{
			Select("Lab");
			foreach (MenuItem m in form.Menu.MenuItems[2].MenuItems)
				if (m.Text == "Advanced Features") m.PerformClick();
			Assert.NotNull(Node(tree.Nodes[0].Nodes, "System"));
			// The toggle reloads the tree and selects its root, so Back must find Lab again among
			// the reloaded nodes.
			Assert.Same(tree.Nodes[0], tree.SelectedNode);
			Assert.Contains("Staff|", Items());
			Press("back");
			Assert.Same(Node(tree.Nodes[0].Nodes, "Lab"), tree.SelectedNode);
			Assert.Contains("PC01|", Items());
		}

		[Fact]
		public void BackAndForward()
		{
			TreeNode lab = Select("Lab");
			TreeNode staff = Select("Staff");
			Press("back");
			Assert.Same(lab, tree.SelectedNode);
			Assert.Contains("PC01|", Items());
			Assert.True(bar.Buttons[7].Enabled);
			Press("forward");
			Assert.Same(staff, tree.SelectedNode);
			Assert.Contains("Alice Smith|", Items());
		}

		[Fact]
		public void DropFromListMovesIntoNodesContainer()
		{
			TreeNode box = Select("Main Tests");
			box.Expand();
			TreeNode target = Node(box.Nodes, "Main Rename");
			ListViewItem contact = null;
			foreach (ListViewItem i in view.LView.Items) if (i.Text == "Main Contact") contact = i;
			// DragEventArgs carries screen coordinates, so a point two pixels inside the target
			// node is converted from tree coordinates.
			Point p = tree.PointToScreen(new Point(target.Bounds.X + 2, target.Bounds.Y + 2));
			// Wraps the contact's list item in an array stored under the array type's full name.
			DataObject data = new DataObject("System.Windows.Forms.ListViewItem[]", new ListViewItem[] { contact });
			Call(tree, "OnDragDrop", new DragEventArgs(data, 0, p.X, p.Y, DragDropEffects.Move, DragDropEffects.Move));
			Assert.True(Exists("CN=Main Contact,OU=Main Rename," + Box));
			Assert.DoesNotContain("Main Contact|", Items());
		}

		[Fact]
		public void RenameInTree()
		{
			// The child is created before expanding so that it loads under the node being renamed
			// and its path can be checked afterwards.
			new DirectoryEntry("LDAP://OU=Main Rename," + Box).Children.Add("OU=Main Child", "organizationalUnit").CommitChanges();
			Select("Main Tests").Expand();
			TreeNode node = tree.SelectedNode = Node(tree.SelectedNode.Nodes, "Main Rename");
			Call(tree, "OnAfterLabelEdit", new NodeLabelEditEventArgs(node, "Main Renamed"));
			Assert.True(Exists("OU=Main Renamed," + Box));
			Assert.Equal("LDAP://OU=Main Renamed," + Box, node.Tag);
			// Its child, the list and the toolbar follow.
			Assert.Equal("LDAP://OU=Main Child,OU=Main Renamed," + Box, node.Nodes[0].Tag);
			Assert.Equal(node.Tag, view.LView.Tag);
			Assert.Equal(node.Tag, bar.Path);
		}

		[Fact]
		public void MoveContainerFromTreeThenFromList()
		{
			new DirectoryEntry("LDAP://" + Box).Children.Add("OU=Main Move", "organizationalUnit").CommitChanges();
			TreeNode box = Select("Main Tests");
			// Main Move was added after the form loaded, so it shows in the tree only after a
			// refresh.
			Press("refresh");
			box.Expand();
			tree.SelectedNode = Node(box.Nodes, "Main Move");
			Move(Pop(tree), "Main Rename");
			Assert.True(Exists("OU=Main Move,OU=Main Rename," + Box));
			Assert.Null(Node(box.Nodes, "Main Move"));
			Assert.NotNull(Node(Node(box.Nodes, "Main Rename").Nodes, "Main Move"));
			Assert.Same(box, tree.SelectedNode);
			Assert.DoesNotContain("Main Move|", Items());

			// Selecting Main Rename lists its children, where Main Move now sits; moving it to
			// Main Tests takes the branch of Move that selects Main Tests itself.
			tree.SelectedNode = Node(box.Nodes, "Main Rename");
			foreach (ListViewItem i in view.LView.Items) i.Selected = i.Text == "Main Move";
			Move(Pop(view.LView), "Main Tests");
			Assert.True(Exists("OU=Main Move," + Box));
			Assert.Equal(0, Node(box.Nodes, "Main Rename").Nodes.Count);
			Assert.NotNull(Node(box.Nodes, "Main Move"));
			Assert.Equal("", Items());
		}

		[Fact]
		public void ToolbarDeleteOnAMouseClickDeletesTheListsSelection()
		{
			Select("Main Tests");
			foreach (ListViewItem i in view.LView.Items) i.Selected = i.Text == "Main Contact";
			view.LView.Focus();
			// Processes pending messages so that the list has focus before the click arrives.
			Application.DoEvents();
			// A real click: the mouse goes down and up on the button.
			Rectangle r = bar.Buttons[3].Rectangle;
			// Mouse-down then mouse-up, the standard left-button messages; wParam 1 on the down
			// marks the left button as held.
			foreach (int msg in new int[] { 0x201, 0x202 })
			{
				// The point goes in lParam, y in the high word and x in the low word, five pixels
				// inside the button: a button at (24, 2) gives (7 << 16) | 29.
				Message m = Message.Create(bar.Handle, msg, (IntPtr)(msg == 0x201 ? 1 : 0), (IntPtr)(((r.Y + 5) << 16) | (r.X + 5)));
				typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(bar, new object[] { m });
			}
			Assert.False(Exists("CN=Main Contact," + Box));
		}

		[Fact]
		public void ServicesWindowListsTheComputersServices()
		{
			Select("Lab");
			// PC02 refuses the current account: the window stays empty after the message.
			foreach (string pc in new string[] { "PC01", "PC02" })
			{
				foreach (ListViewItem i in view.LView.Items) i.Selected = i.Text == pc;
				using (DialogAnswerer answer = new DialogAnswerer("OK"))
					Item(Pop(view.LView), "Manage").MenuItems[3].PerformClick();
				ListView services = null;
				foreach (Form f in Application.OpenForms)
					if (f.Text == "Services on " + pc)
						services = (ListView)f.Controls[0].Controls.Find("listView1", true)[0];
				Assert.Equal(pc == "PC01", services.Items.Count > 0);
			}
		}
	}
}
