/*
 * Drives the Export form the way the program opens it, against the sample directory and the
 * options.xml beside explib.dll. The helpers find controls by name at any depth, check tree nodes
 * and object-type items, and raise toolbar clicks through the toolbar's protected handler.
 * DialogAnswerer answers the save and options dialogs that a click opens, so each click returns
 * only after those dialogs close. The options test rewrites options.xml and restores its text in a
 * finally block, so later tests still see the five default columns.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using explib;
using Xunit;

namespace TelraLin.Tests
{
	public class ExportTests
	{
		// As the program opens it: new Export(), Show (Load builds the tree from the directory).
		static Export Open()
		{
			Export exp = new Export();
			exp.Show();
			// Handles the messages queued by Show before the test reads the form's controls.
			Application.DoEvents();
			return exp;
		}

		static Control Get(Control form, string name)
		{
			// Searches all descendants; [0] throws if no control has this name.
			return form.Controls.Find(name, true)[0];
		}

		static int Count(TreeNodeCollection nodes, bool state)
		{
			int n = 0;
			foreach (TreeNode t in nodes)
				n += (t.Checked == state ? 1 : 0) + Count(t.Nodes, state);
			return n;
		}

		// Checks only OU=Staff, and the object types given by tag.
		static void Select(Export exp, params string[] tags)
		{
			TreeView tree = (TreeView)Get(exp, "treeLocation");
			// The first test expects exactly one checked node afterwards, so unchecking the domain
			// node must also clear its subtree before Staff is checked again.
			tree.Nodes[0].Checked = false;
			foreach (TreeNode t in tree.Nodes[0].Nodes)
				if (t.Text == "Staff") t.Checked = true;
			foreach (string tag in tags)
				foreach (ListViewItem item in ((ListView)Get(exp, "lstObjects")).Items)
					if (item.Tag.ToString() == tag) item.Checked = true;
		}

		// Clicks a toolbar button as the toolbar raises it.
		static void Click(Export exp, string tag)
		{
			ToolBar bar = (ToolBar)Get(exp, "tlbrAction");
			// Clears the status bar first, so that text left by an earlier click does not remain.
			Get(exp, "statusBar1").Text = "";
			foreach (ToolBarButton b in bar.Buttons)
				if (tag.Equals(b.Tag))
					typeof(ToolBar).GetMethod("OnButtonClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(bar, new object[] { new ToolBarButtonClickEventArgs(b) });
		}

		[Fact]
		public void LoadChecksDomainTreeAndStaffSubtree()
		{
			using (Export exp = Open())
			{
				TreeView tree = (TreeView)Get(exp, "treeLocation");
				Assert.Equal("corp.example.com", tree.Nodes[0].Text);
				// At Load every node starts checked, since none is unchecked.
				Assert.Equal(0, Count(tree.Nodes, false));
				Select(exp);
				Assert.Equal(1, Count(tree.Nodes, true));
				// The options' columns head the preview at Load: options.xml was found beside explib.dll.
				Assert.Equal(5, ((ListView)Get(exp, "lstPreview")).Columns.Count);
			}
		}

		[Fact]
		public void LoadBindsWithTheAccountGiven()
		{
			Export exp = new Export();
			exp.Username = "CORP\\Administrator";
			exp.Password = "not the password";
			// The directory refuses the bind, so Load fails and the form does not open.
			exp.Show();
			Application.DoEvents();
			// The form stays hidden because Load failed on the refused bind.
			Assert.False(exp.Visible);
			exp.Dispose();
		}

		[Fact]
		public void CheckingObjectTypesWritesFilter()
		{
			using (Export exp = Open())
			{
				Select(exp, "user", "group");
				Assert.Equal("(|(&(objectCategory=person)(objectClass=user))(objectCategory=group))", Get(exp, "txtFilter").Text);
				// Unchecking a kind takes it out of the filter.
				foreach (ListViewItem item in ((ListView)Get(exp, "lstObjects")).Items)
					if (item.Tag.ToString() == "group") item.Checked = false;
				Assert.Equal("(|(&(objectCategory=person)(objectClass=user)))", Get(exp, "txtFilter").Text);
				Select(exp, "all");
				Assert.Equal("(objectCategory=*)", Get(exp, "txtFilter").Text);
				int n = 0;
				foreach (ListViewItem item in ((ListView)Get(exp, "lstObjects")).Items)
					if (item.Checked) n++;
				// Checking "all" leaves only that item checked; the user and group items are
				// cleared.
				Assert.Equal(1, n);
			}
		}

		[Fact]
		public void PreviewAfterCancelledExportListsStaffUsersWithConvertedValues()
		{
			// The answerer cancels the save dialog that the export click opens, so nothing is
			// written.
			using (new DialogAnswerer("Cancel"))
			using (Export exp = Open())
			{
				Select(exp, "user");
				Click(exp, "export");
				// Preview has finished when the click returns.
				Click(exp, "preview");
				ListView list = (ListView)Get(exp, "lstPreview");
				Assert.Equal(2, list.Items.Count);
				Assert.Equal("objectGuid", list.Columns[4].Text);
				// The two users may come in either order, so the test picks the row by its name.
				ListViewItem alice = list.Items[list.Items[0].Text == "Alice Smith" ? 0 : 1];
				Assert.Equal("Alice Smith", alice.Text);
				Assert.Equal("alice", alice.SubItems[1].Text);
				// Parse and the Guid constructor throw unless the raw values were turned into a
				// date and a GUID.
				DateTime.Parse(alice.SubItems[3].Text);
				new Guid(alice.SubItems[4].Text);
			}
		}

		[Fact]
		public void ExportWritesCsvFile()
		{
			string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "explib-test.csv");
			File.Delete(file);
			using (Export exp = Open())
			using (DialogAnswerer answer = new DialogAnswerer("Save", delegate(Form f)
			{
				// Mono's file dialog: the file name box is the ComboBox still empty.
				foreach (Control c in f.Controls)
					if (c is ComboBox && c.Text == "") c.Text = file;
			}))
			{
				Select(exp, "user");
				Click(exp, "export");
				// Seen[0] is the save dialog itself; Seen[1] is the message shown when the export
				// has finished.
				Assert.StartsWith("Complete: ", (string)answer.Seen[1]);
				string[] lines = File.ReadAllLines(file);
				Assert.Equal(2, lines.Length);
				// Every row keeps the five columns, the empty description included.
				Assert.Contains("Alice Smith,alice,,", String.Join("\n", lines));
				Assert.Equal(5, lines[0].Split(',').Length);
			}
		}

		[Fact]
		public void OptionsWritesFileThatExportReads()
		{
			string xml = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(Export).Assembly.Location), "options.xml");
			// Keeps the original text so that the finally block can restore it.
			string saved = File.ReadAllText(xml);
			int shown = 0;
			try
			{
				using (DialogAnswerer answer = new DialogAnswerer("OK", delegate(Form f)
				{
					ListBox names = (ListBox)Get(f, "lstColumns");
					shown = names.Items.Count;
					// Removes the third of the five columns and adds cn, so the list still has
					// five entries, with cn last.
					names.SelectedIndex = 2;
					DialogAnswerer.Find(f, "Remove").PerformClick();
					Get(f, "txtProperty").Text = "cn";
					DialogAnswerer.Find(f, "Add").PerformClick();
				}))
				using (Export exp = Open())
					Click(exp, "edit");
				Assert.Equal(5, shown);
				using (Export exp = Open())
				{
					string heads = "";
					foreach (ColumnHeader h in ((ListView)Get(exp, "lstPreview")).Columns) heads += h.Text + ",";
					Assert.Equal("name,sAMAccountName,whenCreated,objectGuid,cn,", heads);
				}
			}
			finally
			{
				File.WriteAllText(xml, saved);
			}
		}
	}
}
