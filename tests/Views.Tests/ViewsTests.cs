/*
 * Checks the list views on their own, without the main window. The domain list is built from the
 * Staff OU and the domain root. The services list of PC01 is driven by right-clicking a row and
 * then clicking a button.
 */
using System.DirectoryServices;
using System.Reflection;
using System.Windows.Forms;
using TelraLin.ImgLib;
using TelraLin.Views;
using Xunit;

namespace TelraLin.Tests
{
	public class ViewsTests
	{
		const string Root = "LDAP://DC=corp,DC=example,DC=com";

		static string Row(ListView list, string name)
		{
			foreach (ListViewItem i in list.Items)
				if (i.Text == name) return i.SubItems[1].Text + " " + i.ImageIndex;
			return null;
		}

		[Fact]
		public void DomainListShowsStaffWithIconsAndCount()
		{
			DomainListView view = new DomainListView();
			view.BuildList(new DirectoryEntry(Root.Replace("//", "//OU=Staff,")));
			ImageList images = ImageLibrary.frmMainImages();
			Assert.Equal(4, view.LView.Items.Count);
			Assert.Equal("user " + ImageLibrary.ImageIndex("user", images), Row(view.LView, "Alice Smith"));
			Assert.Equal("user " + ImageLibrary.ImageIndex("usrdis", images), Row(view.LView, "Bob Jones"));
			Assert.Equal("group " + ImageLibrary.ImageIndex("group", images), Row(view.LView, "Staff Team"));
			Assert.Equal("contact " + ImageLibrary.ImageIndex("contact", images), Row(view.LView, "Carol Vendor"));
			Assert.Equal("Staff     4  objects", ((StatusBar)view.Controls[1]).Panels[0].Text);
		}

		[Fact]
		public void AdvancedViewListsSystem()
		{
			DomainListView view = new DomainListView();
			view.Path = new DirectoryEntry(Root);
			// The toggle relists the container set in Path: false leaves System out while Users
			// stays.
			view.ToggleAdvancedView(false);
			Assert.Null(Row(view.LView, "System"));
			Assert.NotNull(Row(view.LView, "Users"));
			view.ToggleAdvancedView(true);
			Assert.NotNull(Row(view.LView, "System"));
		}

		// Right-clicks the row (as the user does to enable the buttons), then clicks the button.
		static void Click(ServiceListView view, ListView list, int row, string button)
		{
			typeof(Control).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list,
				new object[] { new MouseEventArgs(MouseButtons.Right, 1, 5, list.Items[row].Bounds.Y + 2, 0) });
			DialogAnswerer.Find(view, button).PerformClick();
		}

		[Fact]
		public void ServicesStopStartRestart()
		{
			Form form = new Form();
			ServiceListView view = new ServiceListView("PC01");
			view.Dock = DockStyle.Fill;
			form.Controls.Add(view);
			form.Show();
			// GO hands back the list that shows the services.
			ListView list = view.GO();
			// Rows gives name and state pairs, each followed by a bar.
			Assert.Equal("Print Spooler|Started|Windows Time|Stopped|Task Scheduler|Started|", Rows(list));
			Click(view, list, 0, "Stop");
			Assert.Equal("Stopped", list.Items[0].SubItems[1].Text);
			Click(view, list, 0, "Start");
			// Start puts row 0 back to Started and Restart leaves row 2 Started, so the rows end
			// as they began.
			Click(view, list, 2, "Restart");
			Assert.Equal("Print Spooler|Started|Windows Time|Stopped|Task Scheduler|Started|", Rows(list));
			form.Close();
		}

		static string Rows(ListView list)
		{
			string s = "";
			foreach (ListViewItem i in list.Items) s += i.Text + "|" + i.SubItems[1].Text + "|";
			return s;
		}
	}
}
