using System;
using System.Collections;
using System.DirectoryServices;
using System.IO;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using TelraLin.Menus;
using Xunit;

namespace TelraLin.Tests
{
	/// <summary>
	/// The menus as the program joins them: a TreeContextMenu on a plain ListView / TreeView tagged
	/// with paths of the sample directory. Objects made here live under OU=Menus Tests.
	/// </summary>
	public class MenusTests : IDisposable
	{
		const string Dom = "DC=corp,DC=example,DC=com";
		/// <summary>
		/// Every object a test makes is created under this OU, so dropping it removes all of them
		/// at once.
		/// </summary>
		const string Box = "OU=Menus Tests," + Dom;
		Form form = new Form();
		ListView list = new ListView();
		TreeView tree = new TreeView();
		/// <summary>
		/// Holds the last ObjectAltered event from any menu made by Pop.
		/// </summary>
		ObjectAlteredEventArgs altered;

		public MenusTests()
		{
			// The list's tag names its container; Pop with no objects pops the menu on this
			// container.
			list.Tag = Ldap(Box);
			form.Controls.Add(list);
			form.Controls.Add(tree);
			tree.Top = 120;
			form.Show();
			// Dropping first means objects left by an interrupted run cannot make the Add below
			// fail.
			Drop(Box);
			new DirectoryEntry(Ldap(Dom)).Children.Add("OU=Menus Tests", "organizationalUnit").CommitChanges();
		}

		public void Dispose()
		{
			Drop(Box);
			form.Close();
		}

		static string Ldap(string dn) { return "LDAP://" + dn; }

		static bool Exists(string dn)
		{
			// Any exception, such as an object not found, counts as absent, and so does an entry
			// whose name has no value.
			try { return new DirectoryEntry(Ldap(dn)).Properties["name"].Value != null; }
			catch (Exception) { return false; }
		}

		static void Drop(string dn)
		{
			if (Exists(dn)) new DirectoryEntry(Ldap(dn)).DeleteTree();
		}

		static string Make(string rdn, string cls)
		{
			DirectoryEntry e = new DirectoryEntry(Ldap(Box)).Children.Add(rdn, cls);
			// A user gets a logon name from its RDN value: "CN=RenameMe" gives "menusRenameMe".
			if (cls == "user") e.Properties["sAMAccountName"].Value = "menus" + rdn.Substring(3);
			e.Properties["description"].Value = "made by Menus.Tests";
			e.CommitChanges();
			// Returns the new object's full DN.
			return rdn + "," + Box;
		}

		static object Call(object o, string name, object arg)
		{
			// Reaches protected or private instance methods that take one argument, such as
			// OnPopup and OnAfterLabelEdit.
			return o.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, new object[] { arg });
		}

		// The menu as it pops up on the list with this object selected (none: on the container).
		TreeContextMenu Pop(params string[] dns)
		{
			list.Items.Clear();
			foreach (string dn in dns)
			{
				// The item's text is the RDN value: for "CN=PC01,OU=Lab,..." the comma is at 7, so
				// Substring(3, 4) gives "PC01".
				ListViewItem item = list.Items.Add(dn.Substring(3, dn.IndexOf(',') - 3));
				item.Tag = Ldap(dn);
				// Every object passed in is selected, since the menu is built for the selection.
				item.Selected = true;
			}
			return Pop(list);
		}

		TreeContextMenu Pop(Control source)
		{
			TreeContextMenu menu = new TreeContextMenu();
			menu.ObjectAltered += delegate(object s, ObjectAlteredEventArgs e) { altered = e; };
			// Mono keeps the control a context menu was shown on here.
			typeof(ContextMenu).GetField("src_control", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(menu, source);
			Call(menu, "OnPopup", EventArgs.Empty);
			return menu;
		}

		static MenuItem Item(Menu menu, string text)
		{
			foreach (MenuItem item in menu.MenuItems)
			{
				// Searches depth-first, so when a text appears in more than one submenu, the first
				// one found wins.
				if (item.Text == text) return item;
				MenuItem sub = Item(item, text);
				if (sub != null) return sub;
			}
			return null;
		}

		static string Texts(Menu menu)
		{
			string s = "";
			// Lists only the top level, joined by "|", separators included as "-".
			foreach (MenuItem item in menu.MenuItems) s += (s == "" ? "" : "|") + item.Text;
			return s;
		}

		// Clicks the item, answering its dialogs; returns what they showed.
		static string Click(Menu menu, string text, string button, DialogAnswerer.FillHandler fill)
		{
			using (DialogAnswerer answerer = new DialogAnswerer(button, fill))
			{
				Item(menu, text).PerformClick();
				// PerformClick returns once the item's modal dialogs have closed, so Seen is
				// complete here before the answerer is disposed.
				return string.Join("\n", (string[])answerer.Seen.ToArray(typeof(string)));
			}
		}

		static void Set(Form f, string name, string text)
		{
			f.Controls.Find(name, true)[0].Text = text;
		}

		[Fact]
		public void ObjectMenusOfComputerOuAndUser()
		{
			TreeContextMenu menu = Pop("CN=PC01,OU=Lab," + Dom);
			// The computer's menu shows Enable, while of the two staff users below, one shows
			// Disable and the other Enable: the item follows each account's disabled state.
			Assert.Equal("Tools|-|Manage|-|Move|Enable|Rename|Delete|-|Properties", Texts(menu));
			Assert.Equal("Shutdown|Wake On Lan|Show Logged On User|Log Off User|Lock Computer|Show SP/Hotfixes|Manage Printers|Manage Processes|View/Remove Installed Software|Network Card Info", Texts(Item(menu, "Tools")));
			Assert.Equal("Computer Management|Event Viewer|Local Users and Groups|Services", Texts(Item(menu, "Manage")));
			string computer = null;
			menu.ServicesClicked += delegate(object s, ServicesClickEventArgs e) { computer = e.Computer; };
			Item(menu, "Services").PerformClick();
			// ServicesClicked reports the computer by its RDN value.
			Assert.Equal("PC01", computer);

			menu = Pop("OU=Lab," + Dom);
			Assert.Equal("Tools|-|Move|Export List|-|New|-|Rename|Delete|-|Properties", Texts(menu));
			Assert.Equal("Advanced Export|Update Users", Texts(Item(menu, "Tools")));
			// Advanced Export opens with this OU checked and selected, the domain not.
			Item(menu, "Advanced Export").PerformClick();
			Form export = null;
			// The export form opens as a separate window, so it is looked up among the open forms.
			foreach (Form f in Application.OpenForms) if (f is explib.Export) export = f;
			TreeView location = (TreeView)export.Controls.Find("treeLocation", true)[0];
			Assert.Equal("Lab", location.SelectedNode.Text);
			Assert.True(location.SelectedNode.Checked && !location.Nodes[0].Checked);
			export.Close();
			foreach (string kind in new string[] { "User", "InetOrgPerson", "Group", "Organizational Unit", "Contact", "Computer" })
				Assert.NotNull(Item(Item(menu, "New"), kind));

			Assert.Equal("Move|Disable|Rename|Delete|-|Properties", Texts(Pop("CN=Alice Smith,OU=Staff," + Dom)));
			Assert.Equal("Move|Enable|Rename|Delete|-|Properties", Texts(Pop("CN=Bob Jones,OU=Staff," + Dom)));
			// On the list's empty area, New offers what the list's container allows.
			list.Tag = Ldap("CN=Builtin," + Dom);
			// The Builtin container does not allow an OU, so New leaves that kind out.
			Assert.Null(Item(Item(Pop(), "New"), "Organizational Unit"));
		}

		[Theory]
		[InlineData("User", "CN=Menus User", "user")]
		[InlineData("InetOrgPerson", "CN=Menus Person", "inetOrgPerson")]
		[InlineData("Group", "CN=MenusGroup", "group")]
		[InlineData("Organizational Unit", "OU=MenusOu", "organizationalUnit")]
		[InlineData("Contact", "CN=Menus Contact", "contact")]
		[InlineData("Computer", "CN=MENUSPC", "computer")]
		public void NewObjectThroughItsDialog(string kind, string rdn, string cls)
		{
			// "CN=Menus User" gives "User"; "CN=MenusGroup" has no space, so IndexOf gives -1 and
			// last is the whole RDN, which only the user boxes read.
			string last = rdn.Substring(rdn.IndexOf(' ') + 1);
			Click(Pop(), kind, "OK", delegate(Form f)
			{
				foreach (string box in new string[] { "txtFirst", "txtLast", "txtLogon", "txtName" })
					if (f.Controls.Find(box, true).Length > 0)
						Set(f, box, box == "txtFirst" ? "Menus" : box == "txtLast" ? last : box == "txtLogon" ? "menus" + last.ToLower() : rdn.Substring(3));
				// Picks the third scope; the assertion below then expects groupType 0x80000008.
				if (kind == "Group") ((ComboBox)f.Controls.Find("cmbScope", true)[0]).SelectedIndex = 2;
			});
			DirectoryEntry made = new DirectoryEntry(Ldap(rdn + "," + Box));
			Assert.Equal(cls, made.SchemaClassName);
			Assert.NotNull(altered);
			if (kind == "User" || kind == "InetOrgPerson")
			{
				Assert.Equal("menus" + last.ToLower() + "@corp.example.com", made.Properties["userPrincipalName"].Value);
				Assert.Equal("Menus " + last, made.Properties["displayName"].Value);
			}
			// The expected value has its high bit set, so it is cast unchecked to the int the
			// property holds.
			if (kind == "Group") Assert.Equal(unchecked((int)0x80000008), made.Properties["groupType"].Value);
			if (kind == "Computer")
			{
				Assert.Equal("MENUSPC$", made.Properties["sAMAccountName"].Value);
				// Only bit 0x1000 is checked, so other flags set on the new computer do not
				// matter.
				Assert.Equal(0x1000, (int)made.Properties["userAccountControl"].Value & 0x1000);
			}
		}

		[Fact]
		public void RenameInList()
		{
			string dn = Make("CN=RenameMe", "user");
			Item(Pop(dn), "Rename").PerformClick();
			// Ends the label edit of item 0 as the list would after typing, which is where the
			// rename happens.
			Call(list, "OnAfterLabelEdit", new LabelEditEventArgs(0, "Renamed"));
			Assert.True(Exists("CN=Renamed," + Box));
			Assert.False(Exists(dn));
			// The item's tag must follow the object to its new path.
			Assert.Equal(Ldap("CN=Renamed," + Box), list.Items[0].Tag);
		}

		[Fact]
		public void MoveIntoChosenContainer()
		{
			Make("OU=Target", "organizationalUnit");
			string dn = Make("CN=MoveMe", "user");
			Click(Pop(dn), "Move", "OK", delegate(Form f)
			{
				TreeView t = (TreeView)f.Controls.Find("treeContainers", true)[0];
				foreach (TreeNode n in t.Nodes[0].Nodes)
					if (n.Text == "Menus Tests") { n.Expand(); t.SelectedNode = n.Nodes[0]; }
			});
			Assert.True(Exists("CN=MoveMe,OU=Target," + Box));
			Assert.False(Exists(dn));
		}

		[Fact]
		public void DeleteFromListAndTree()
		{
			string dn = Make("CN=DelMe", "contact"), ou = Make("OU=DelOu", "organizationalUnit");
			Click(Pop(dn), "Delete", "Yes", null);
			Assert.False(Exists(dn));
			// After a delete, the event reports the container rather than the deleted object.
			Assert.Equal(Ldap(Box), altered.Path);

			TreeNode parent = tree.Nodes.Add("Menus Tests");
			parent.Tag = Ldap(Box);
			tree.SelectedNode = parent.Nodes.Add("DelOu");
			tree.SelectedNode.Tag = Ldap(ou);
			Click(Pop(tree), "Delete", "Yes", null);
			Assert.False(Exists(ou));
			// Deleting from the tree also removes the node there.
			Assert.Equal(0, parent.Nodes.Count);
			Assert.Equal(Ldap(Box), altered.Path);
		}

		[Fact]
		public void DisableThenEnable()
		{
			string dn = Make("CN=Switch", "user");
			DirectoryEntry user = new DirectoryEntry(Ldap(dn));
			// Starting from 0x220, Disable must give 0x222 and Enable must give 0x220 again, so
			// only bit 0x2 changes.
			user.Properties["userAccountControl"].Value = 0x220;
			user.CommitChanges();
			Item(Pop(dn), "Disable").PerformClick();
			Assert.Equal(0x222, new DirectoryEntry(Ldap(dn)).Properties["userAccountControl"].Value);
			Item(Pop(dn), "Enable").PerformClick();
			Assert.Equal(0x220, new DirectoryEntry(Ldap(dn)).Properties["userAccountControl"].Value);
		}

		[Fact]
		public void ExportListWritesTabAndCsv()
		{
			DirectoryEntry exported = new DirectoryEntry(Ldap(Make("CN=Exported", "contact")));
			exported.Properties["description"].Value = "made by \"Menus\", Tests";
			exported.CommitChanges();
			// Pass 0 writes the tab-separated .txt and pass 1 writes the .csv, each chosen by
			// index in the dialog's type box.
			string[] files = { Path.GetTempPath() + "menus-export.txt", Path.GetTempPath() + "menus-export.csv" };
			for (int i = 0; i < 2; i++)
			{
				File.Delete(files[i]);
				Click(Pop(Box), "Export List", "Save", delegate(Form f)
				{
					foreach (Control c in f.Controls)
						if (c.GetType() == typeof(ComboBox))
						{
							// The box with two items is taken as the file type choice, and the
							// other ComboBox as the file name.
							if (((ComboBox)c).Items.Count == 2) ((ComboBox)c).SelectedIndex = i;
							else c.Text = files[i];
						}
				});
				// CSV quotes each value, so the description's comma stays in its column.
				Assert.Equal(new string[] { i == 0 ? "Name\tType\tDescription" : "Name,Type,Description", i == 0 ? "Exported\tcontact\tmade by \"Menus\", Tests" : "\"Exported\",\"contact\",\"made by \"\"Menus\"\", Tests\"" }, File.ReadAllLines(files[i]));
			}
		}

		[Fact]
		public void LogOffUserLogsOffTheComputersUser()
		{
			ManagementObjectSearcher user = new ManagementObjectSearcher(new ManagementScope(@"\\PC01\root\cimv2"), new ObjectQuery("SELECT UserName FROM Win32_ComputerSystem"));
			foreach (ManagementObject o in user.Get()) Assert.NotNull(o["UserName"]);
			Click(Pop("CN=PC01,OU=Lab," + Dom), "Log Off User", "OK", null);
			foreach (ManagementObject o in user.Get()) Assert.Null(o["UserName"]);
		}

		[Fact]
		public void WakeOnLanFindsTheComputersMac()
		{
			// "WinRadar WOL" tells of the packet sent; a computer not found shows "WinRadar WOL Error".
			Assert.Equal("WinRadar WOL: OK ", Click(Pop("CN=PC01,OU=Lab," + Dom), "Wake On Lan", "OK", null));
		}

		[DllImport("libc")] static extern int dup(int fd);
		[DllImport("libc")] static extern int dup2(int fd, int fd2);
		[DllImport("libc")] static extern int open(string path, int flags, int mode);
		[DllImport("libc")] static extern int close(int fd);

		[Fact]
		public void PropertiesReachShowProperties()
		{
			string dn = "CN=Alice Smith,OU=Staff," + Dom, file = Path.GetTempPath() + "menus-props.txt", text = "";
			// The native stand-in prints to the process's standard output: catch it in a file.
			int saved = dup(1), fd = open(file, 0x241, 420);
			dup2(fd, 1);
			try
			{
				Item(Pop(dn), "Properties").PerformClick();
				// Polls every 100 ms for up to 50 tries, since the line may be written after the
				// click returns.
				for (int i = 0; i < 50 && !text.Contains("ShowProperties " + Ldap(dn) + "\n"); i++) { Thread.Sleep(100); text = File.ReadAllText(file); }
			}
			finally { dup2(saved, 1); close(fd); close(saved); }
			Assert.Contains("ShowProperties " + Ldap(dn) + "\n", text);
		}

		[Fact]
		public void ToolbarHistoryButtons()
		{
			TopToolBar bar = new TopToolBar();
			ArrayList history = new ArrayList(new string[] { "a", "b", "c" });
			ArrayList directions = new ArrayList();
			bar.HistoryClicked += delegate(object s, HistoryClickEventArgs e) { directions.Add(e.Forward); };
			// Buttons 6 and 7 step back and forward: at position 0 of three entries, back is off
			// and forward is on; at 2 it is the reverse.
			bar.DisableEnableHistoryButtons(history, 0);
			Assert.False(bar.Buttons[6].Enabled);
			Assert.True(bar.Buttons[7].Enabled);
			bar.DisableEnableHistoryButtons(history, 2);
			Assert.True(bar.Buttons[6].Enabled);
			Assert.False(bar.Buttons[7].Enabled);
			bar.DisableEnableHistoryButtons(new ArrayList(new string[] { "a" }), 0);
			Assert.False(bar.Buttons[6].Enabled || bar.Buttons[7].Enabled);
			Call(bar, "OnButtonClick", new ToolBarButtonClickEventArgs(bar.Buttons[6]));
			Call(bar, "OnButtonClick", new ToolBarButtonClickEventArgs(bar.Buttons[7]));
			// Even with both buttons disabled, raising the click reports false for button 6 and
			// true for button 7.
			Assert.Equal(new object[] { false, true }, directions.ToArray());
		}

		[Fact]
		public void ToolsMenuEnablesComputerActionsForAComputerOnly()
		{
			TelraLin.Menus.MainMenu main = new TelraLin.Menus.MainMenu();
			main.adView = list;
			main.adTree = tree;
			foreach (string dn in new string[] { "CN=PC01,OU=Lab," + Dom, "CN=Alice Smith,OU=Staff," + Dom })
			{
				Pop(dn);
				// The menu reads the focused control's selection; DoEvents lets the focus change
				// take effect first.
				list.Focus();
				Application.DoEvents();
				main.toolsMenu_Popup();
				foreach (MenuItem item in main.MenuItems[1].MenuItems)
					if (item.Text != "-") Assert.Equal(item.Text.StartsWith("Advanced") || item.Text.StartsWith("Bulk") || dn.StartsWith("CN=PC01"), item.Enabled);
			}
			// The tree focused with no node selected: the menu is built, the computer actions off.
			tree.SelectedNode = null;
			tree.Focus();
			Application.DoEvents();
			main.toolsMenu_Popup();
			// The fourth item is one of the computer actions, so it must be off.
			Assert.False(main.MenuItems[1].MenuItems[3].Enabled);
		}
	}
}
