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
			Drop();
			DirectoryEntry box = new DirectoryEntry("LDAP://" + Dom).Children.Add("OU=Main Tests", "organizationalUnit");
			box.CommitChanges();
			new DirectoryEntry("LDAP://" + Box).Children.Add("OU=Main Rename", "organizationalUnit").CommitChanges();
			new DirectoryEntry("LDAP://" + Box).Children.Add("CN=Main Contact", "contact").CommitChanges();
			form = new frmMain();
			form.Show();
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
			foreach (Form f in Application.OpenForms) open.Add(f);
			foreach (Form f in open) f.Close();
			Drop();
		}

		static void Drop()
		{
			try { new DirectoryEntry("LDAP://" + Box).DeleteTree(); }
			catch (Exception) { }
		}

		static bool Exists(string dn)
		{
			try { return new DirectoryEntry("LDAP://" + dn).Properties["name"].Value != null; }
			catch (Exception) { return false; }
		}

		static object Call(object o, string name, object arg)
		{
			return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, new object[] { arg });
		}

		TreeNode Node(TreeNodeCollection nodes, string text)
		{
			foreach (TreeNode n in nodes) if (n.Text == text) return n;
			return null;
		}

		TreeNode Select(string text)
		{
			tree.SelectedNode = Node(tree.Nodes[0].Nodes, text);
			return tree.SelectedNode;
		}

		string Items()
		{
			string s = "";
			foreach (ListViewItem i in view.LView.Items) s += i.Text + "|";
			return s;
		}

		void Press(string tag)
		{
			foreach (ToolBarButton b in bar.Buttons)
				if (tag.Equals(b.Tag)) Call(bar, "OnButtonClick", new ToolBarButtonClickEventArgs(b));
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
			Assert.True(bar.Buttons[6].Enabled);
			Assert.False(bar.Buttons[7].Enabled);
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
			Point p = tree.PointToScreen(new Point(target.Bounds.X + 2, target.Bounds.Y + 2));
			DataObject data = new DataObject("System.Windows.Forms.ListViewItem[]", new ListViewItem[] { contact });
			Call(tree, "OnDragDrop", new DragEventArgs(data, 0, p.X, p.Y, DragDropEffects.Move, DragDropEffects.Move));
			Assert.True(Exists("CN=Main Contact,OU=Main Rename," + Box));
			Assert.DoesNotContain("Main Contact|", Items());
		}

		[Fact]
		public void RenameInTree()
		{
			TreeNode node = Node(Select("Main Tests").Nodes, "Main Rename");
			Call(tree, "OnAfterLabelEdit", new NodeLabelEditEventArgs(node, "Main Renamed"));
			Assert.True(Exists("OU=Main Renamed," + Box));
			Assert.Equal("LDAP://OU=Main Renamed," + Box, node.Tag);
		}

		[Fact]
		public void ServicesWindowListsTheComputersServices()
		{
			Select("Lab");
			foreach (ListViewItem i in view.LView.Items) i.Selected = i.Text == "PC01";
			ContextMenu menu = view.LView.ContextMenu;
			typeof(ContextMenu).GetField("src_control", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(menu, view.LView);
			Call(menu, "OnPopup", EventArgs.Empty);
			foreach (MenuItem m in menu.MenuItems)
				if (m.Text == "Manage") m.MenuItems[3].PerformClick();
			ListView services = null;
			foreach (Form f in Application.OpenForms)
				if (f.Controls.Count > 0 && f.Controls[0] is ServiceListView)
					services = (ListView)f.Controls[0].Controls.Find("listView1", true)[0];
			Assert.True(services.Items.Count > 0);
		}
	}
}
