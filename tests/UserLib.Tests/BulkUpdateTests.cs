/*
 * Exercises the bulk user update against users in the Staff OU. One test drives the whole dialog
 * chain, and the answerer fills in each form by its type as it opens. The other tests open the
 * source and column pickers on their own, with tab-separated, CSV and mdb files, including ones
 * that are missing or empty.
 */
using System;
using System.Collections;
using System.DirectoryServices;
using System.IO;
using System.Windows.Forms;
using userlib;
using Xunit;

namespace TelraLin.Tests
{
	public class BulkUpdateTests
	{
		static string Staff(string cn, string attribute)
		{
			// Null when the user has no value for the attribute.
			object v = new DirectoryEntry("LDAP://CN=" + cn + ",OU=Staff,DC=corp,DC=example,DC=com").Properties[attribute].Value;
			return v == null ? null : v.ToString();
		}

		static void Set(Form f, string name, string text)
		{
			f.Controls.Find(name, true)[0].Text = text;
		}

		static void Pick(Form f, string list, string item)
		{
			ListBox l = (ListBox)f.Controls.Find(list, true)[0];
			// An item not in the list gives index -1, which clears the selection.
			l.SelectedIndex = l.Items.IndexOf(item);
		}

		[Fact]
		public void CsvUsersGetAddressAndProfile()
		{
			string file = Path.Combine(Path.GetTempPath(), "userlib-staff.csv");
			File.WriteAllText(file, "Name,Dept\n\"Alice Smith\",Sales\n\"Bob Jones\",IT\n");
			// The ticks make the street unique, so a value left by an earlier run cannot pass the
			// assertions.
			string street = "006 Userlib Road " + DateTime.Now.Ticks;
			string logDir = (string)Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\TELDARA Software\WinRadar_v2").GetValue("LogDirectory");
			// The log name is month and day, then year: March 13, 2006 gives update.03132006.txt.
			string log = Path.Combine(logDir, "update." + DateTime.Now.ToString("MMdd") + DateTime.Now.Year + ".txt");
			// Only text appended after this length is checked, so entries from earlier runs are
			// ignored.
			long before = File.Exists(log) ? new FileInfo(log).Length : 0;

			using (DialogAnswerer a = new DialogAnswerer("OK", delegate(Form f)
			{
				if (f is UpdateUsersForm)
				{
					((CheckBox)f.Controls.Find("ckCSV", true)[0]).Checked = true;
					Set(f, "txtCSV", file);
				}
				if (f is colSelect) Pick(f, "lstCols", "Name");
				if (f is updateFields)
				{
					Set(f, "txtStreet", street);
					// %USERNAME% is expected to become each user's account name, alice and bob
					// below.
					Set(f, "txtPath", @"\\srv\profiles\%USERNAME%");
				}
			}))
				new UpdateUsersForm().StartUserUpdate(null);

			Assert.Equal(street, Staff("Alice Smith", "streetAddress"));
			Assert.Equal(street, Staff("Bob Jones", "streetAddress"));
			Assert.Equal(@"\\srv\profiles\alice", Staff("Alice Smith", "profilePath"));
			Assert.Equal(@"\\srv\profiles\bob", Staff("Bob Jones", "profilePath"));
			string written = File.ReadAllText(log).Substring((int)before);
			Assert.Contains("Found User .... Alice Smith", written);
			Assert.Contains("Found User .... Bob Jones", written);
			Assert.DoesNotContain("Failed", written);
		}

		[Fact]
		public void SourceTypeFollowsTheCheckedBoxAfterBrowse()
		{
			string csv = Path.Combine(Path.GetTempPath(), "userlib-browsed.csv");
			string txt = Path.ChangeExtension(csv, ".txt");
			File.WriteAllText(csv, "Name\nAlice Smith\n");
			File.WriteAllText(txt, "Mail\tName\r\n");
			UpdateUsersForm form = new UpdateUsersForm();
			using (new DialogAnswerer("OK", delegate(Form f)
			{
				((CheckBox)f.Controls.Find("ckCSV", true)[0]).Checked = true;
				// Mono's file dialog: the file name box is the ComboBox still empty.
				using (new DialogAnswerer("Open", delegate(Form d)
				{
					foreach (Control c in d.Controls)
						if (c is ComboBox && c.Text == "") c.Text = csv;
				}))
					((Button)f.Controls.Find("btnBrowseCsv", true)[0]).PerformClick();
				((CheckBox)f.Controls.Find("ckTab", true)[0]).Checked = true;
				Set(f, "txtTab", txt);
			}))
				Assert.Equal(DialogResult.OK, form.ShowDialog());
			// Browse filled in the CSV path, but the tab box was checked last, so the source type
			// follows the tab box.
			Assert.Equal("txt", form.Filter);
		}

		[Theory]
		[InlineData("userlib-missing.txt", "File Not Found")]
		[InlineData("userlib-empty.txt", "Format Error")]
		public void UnreadableTabFileAbortsColumnDialog(string name, string message)
		{
			string file = Path.Combine(Path.GetTempPath(), name);
			// The file is deleted first so the missing case really is missing; the empty case then
			// writes a file of zero bytes.
			File.Delete(file);
			if (name == "userlib-empty.txt") File.WriteAllText(file, "");
			colSelect c = new colSelect();
			c.Filter = "txt";
			c.Filename = file;
			using (DialogAnswerer a = new DialogAnswerer("OK"))
			{
				Assert.Equal(DialogResult.Abort, c.ShowDialog());
				// The first text the answerer saw names the failure, followed by a colon.
				Assert.StartsWith(message + ": ", (string)a.Seen[0]);
			}
		}

		[Theory]
		[InlineData("txt", "userlib-staff.txt", "Name", "Bob Jones", 2)]
		[InlineData("mdb", "../../../../../../shared/data/nwind.mdb", "LastName", "Davolio", 9)]
		public void SourcesGiveTheirUserColumn(string filter, string name, string column, string user, int count)
		{
			// The path is resolved from the test assembly's directory, so the relative mdb path
			// does not depend on the working directory.
			string file = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(BulkUpdateTests).Assembly.Location), name));
			if (filter == "txt")
				File.WriteAllText(file, "Mail\tName\r\na@corp\tAlice Smith\r\nb@corp\tBob Jones\r\n");
			colSelect c = new colSelect();
			c.Filter = filter;
			c.Filename = file;
			ArrayList users;
			using (new DialogAnswerer("OK", delegate(Form f)
			{
				// For mdb the table picker opens first and Employees is chosen; the column picker
				// then takes the column that holds user names.
				if (f is tableSelect) Pick(f, "lstTables", "Employees");
				if (f is colSelect) Pick(f, "lstCols", column);
			}))
			{
				Assert.Equal(DialogResult.OK, c.ShowDialog());
				users = c.ReturnUserList();
			}
			Assert.Equal(count, users.Count);
			Assert.Contains(user, users.ToArray());
		}
	}
}
