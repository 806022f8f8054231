/*
 * Opens each remote tool as the menus do and checks what it shows or changes on the test
 * computers. xUnit builds a new instance for each test, so each test gets its own answerer. That
 * answerer is active from construction until Dispose, which also closes every form opened through
 * Open. PC99 covers a computer that does not answer.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using WinRadar;
using Xunit;

namespace TelraLin.Tests
{
	/// <summary>
	/// The remote tools as the menus create them: PC01 takes the current account; PC02 asks for
	/// the administrator, whom the answerer types into UserPromptForm. Log offs go to PC02 so
	/// PC01 keeps its logged-on user.
	/// </summary>
	public class WinRadarTests : IDisposable
	{
		/// <summary>
		/// The WMI namespace and the DNS domain passed to each tool.
		/// </summary>
		const string Ns = "\\root\\cimv2", Dom = "corp.example.com";
		ArrayList forms = new ArrayList();
		DialogAnswerer answerer = new DialogAnswerer("OK", delegate(Form f)
		{
			// Only the credential prompt gets its fields filled in.
			if (!(f is UserPromptForm)) return;
			f.Controls["txtUser"].Text = "Administrator";
			f.Controls["txtPassword"].Text = "Adm1n!Passw0rd";
			f.Controls["txtDomain"].Text = "CORP";
		});

		public void Dispose()
		{
			answerer.Dispose();
			foreach (Form f in forms) f.Close();
		}

		// Shows the form as its caller does and returns its control of that name.
		Control Open(Form f, string name)
		{
			forms.Add(f);
			f.Show();
			// Controls[name] finds only direct children, by name.
			return f.Controls[name];
		}

		// Captions of the dialogs the answerer closed.
		string Seen()
		{
			// The cast needs every entry the answerer saw to be a string.
			return string.Join("\n", (string[])answerer.Seen.ToArray(typeof(string)));
		}

		static ListViewItem Item(Control list, string text)
		{
			foreach (ListViewItem i in ((ListView)list).Items)
				if (i.Text == text) return i;
			return null;
		}

		static void Click(Control list, string item, string button)
		{
			Item(list, item).Selected = true;
			// Selecting the item first gives the button a row to act on.
			DialogAnswerer.Find(list.Parent, button).PerformClick();
		}

		[Fact]
		public void HotFixesAndServicePack()
		{
			HotFixForm f = new HotFixForm("PC01", Ns, Dom);
			Assert.NotNull(Item(Open(f, "lvHotFix"), "KB896358"));
			Assert.Equal("Microsoft Windows XP Professional Service Pack 2", f.Controls["lblOS"].Text);
		}

		[Fact]
		public void NetworkCards()
		{
			string info = Open(new IPInfoForm("PC01", Ns, Dom), "txtInfo").Text;
			Assert.Contains("MAC Address: 00:15:5D:01:02:03", info);
			Assert.Contains("DNS Servers: 192.168.10.5, 192.168.10.6", info);
			Assert.DoesNotContain("RAS", info);
		}

		[Fact]
		public void EndProcess()
		{
			Control list = Open(new ProcTermForm("PC01", Ns, Dom), "lvProc");
			// Built with the "g" format of the current culture, so the assertion holds under any
			// culture.
			Assert.Equal(new DateTime(2006, 3, 13, 8, 22, 4).ToString("g"), Item(list, "explorer.exe").SubItems[2].Text);
			Click(list, "notepad.exe", "End Process");
			Assert.Null(Item(list, "notepad.exe"));
			Assert.NotNull(Item(list, "explorer.exe"));
		}

		[Fact]
		public void PausePrinter()
		{
			Control list = Open(new RemotePrintForm("PC01", Ns, Dom), "lvPrinters");
			Click(list, "HP LaserJet 4200 Lab", "Pause");
			Assert.Equal("Paused", Item(list, "HP LaserJet 4200 Lab").SubItems[1].Text);
		}

		[Fact]
		public void LoggedOnUser()
		{
			Assert.Equal("CORP\\alice is logged on to PC01.", Open(new CurrentUserForm("PC01", Ns, Dom), "lblUser").Text);
		}

		[Fact]
		public void ShutdownLogOffClearsUser()
		{
			ShutdownForm f = new ShutdownForm("PC02", Dom);
			((Button)Open(f, "btnOK")).PerformClick();
			Assert.True(f.IsDisposed);
			Assert.Equal("No user is logged on to PC02.", Open(new CurrentUserForm("PC02", Ns, Dom), "lblUser").Text);
			// A restart ends the session and the computer answers; after a shut down it does not.
			f = new ShutdownForm("PC03", Dom);
			((RadioButton)f.Controls["rbRestart"]).Checked = true;
			((Button)Open(f, "btnOK")).PerformClick();
			Assert.Equal("No user is logged on to PC03.", Open(new CurrentUserForm("PC03", Ns, Dom), "lblUser").Text);
			f = new ShutdownForm("PC03", Dom);
			((RadioButton)f.Controls["rbShutdown"]).Checked = true;
			((Button)Open(f, "btnOK")).PerformClick();
			CurrentUserForm user = new CurrentUserForm("PC03", Ns, Dom);
			Open(user, "lblUser");
			// PC03 no longer answers after the shut down, so the form closes itself as it does for
			// an unknown computer.
			Assert.True(user.IsDisposed);
		}

		[Fact]
		public void RemoveSoftware()
		{
			// The domain is passed before the namespace here, unlike for the other forms.
			Control list = Open(new UninstallerForm("PC01", Dom, Ns), "lvProducts");
			Click(list, "Adobe Reader 7.0", "Remove");
			Assert.Null(Item(list, "Adobe Reader 7.0"));
			Assert.Equal(1, ((ListView)list).Items.Count);
		}

		[Fact]
		public void LockLeavesRundll32()
		{
			// Locking leaves a rundll32.exe process behind on PC01.
			new LockWSClass("PC01", Ns, Dom).LockDesktop();
			Assert.NotNull(Item(Open(new ProcTermForm("PC01", Ns, Dom), "lvProc"), "rundll32.exe"));
		}

		[Fact]
		public void LogOffUser()
		{
			Assert.True(new LogoffUser().LogOffNow("PC02", Ns, Dom, null));
		}

		[Fact]
		public void WakeOnLan()
		{
			UdpClient listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 9));
			// The five-second timeout makes Receive throw rather than block when no packet
			// arrives; finally frees port 9.
			listener.Client.ReceiveTimeout = 5000;
			try
			{
				new WOL("PC01", "", null, null, null).execute();
				IPEndPoint from = null;
				byte[] packet = listener.Receive(ref from);
				// A wake-on-LAN packet is six 0xFF bytes followed by the MAC sixteen times: 6 + 16
				// × 6 = 102.
				Assert.Equal(102, packet.Length);
				Assert.Equal("FF-FF-FF-FF-FF-FF", BitConverter.ToString(packet, 0, 6));
				// Steps by six from 6 to 96, checking each of the sixteen copies.
				for (int i = 6; i < 102; i += 6)
					Assert.Equal("00-15-5D-01-02-03", BitConverter.ToString(packet, i, 6));
			}
			finally { listener.Close(); }
		}

		[Fact]
		public void UnknownComputerClosesForm()
		{
			ProcTermForm f = new ProcTermForm("PC99", Ns, Dom);
			Open(f, "lvProc");
			Assert.True(f.IsDisposed);
			// Seen holds the captions of the dialogs the answerer closed, so the connection error
			// must have been shown.
			Assert.Contains("WinRadar Connection Error", Seen());
		}

		[Fact]
		public void CredentialPrompt()
		{
			Assert.NotNull(Item(Open(new HotFixForm("PC02", Ns, Dom), "lvHotFix"), "KB899591"));
			// PC02 asks for credentials, so the logon prompt appears before the hot fixes load.
			Assert.Contains("WinRadar Logon", Seen());
		}
	
		[Fact]
		public void PingPacketWithAnOddPayloadGetsItsChecksum()
		{
			// The words summed include the packet's checksum: ones' complement all ones.
			Type ping = typeof(WOL).Assembly.GetType("WinRadar.Ping");
			object packet = Activator.CreateInstance(ping.GetNestedType("IcmpPacket"));
			Assert.True((bool)ping.GetMethod("GetICMPPacket").Invoke(null, new object[] { packet, (ushort)7, (ushort)1, 33, new RichTextBox() }));
			byte[] bytes = new byte[42];
			// Serializes 41 bytes into a buffer one byte larger, so the odd last byte is summed
			// together with a zero pad.
			ping.GetMethod("Serialize").Invoke(null, new object[] { packet, bytes, 41, 33 });
			int sum = 0;
			for (int i = 0; i < 42; i += 2) sum += BitConverter.ToUInt16(bytes, i);
			while (sum > 0xFFFF) sum = (sum & 0xFFFF) + (sum >> 16);
			Assert.Equal(0xFFFF, sum);
		}
	}
}
