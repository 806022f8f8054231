using System;
using System.DirectoryServices;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace WinRadar
{
	/// <summary>
	/// Wake On Lan: sends the magic packet (six 0xFF bytes, then the MAC sixteen times) by UDP to
	/// port 9 of the broadcast address, the setting WOL_BROADCAST (default 255.255.255.255).
	/// An empty MAC is read from the computer object's netbootGUID (its last six bytes).
	/// </summary>
	public class WOL
	{
		string dlgTitle = "WinRadar WOL Error";
		string _machName;
		string _macAddress;
		string _domainName;
		string _userName;
		string _password;

		public WOL(string mName, string macAddress, string domainName, string userName, string password)
		{
			this._machName = mName;
			this._macAddress = macAddress;
			this._domainName = domainName;
			this._userName = userName;
			this._password = password;
		}

		public void execute()
		{
			try{
				string user = null;
				// A given user name must be found in the directory with its password first.
				if(_userName != null && _userName != ""){
					UAuth auth = new UAuth();
					if(auth.IsUserAuthenticated("", _domainName, _userName, _password) != true){
						MessageBox.Show("The user " + _userName + " could not be authenticated.", dlgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
						return;
					}
					user = _domainName + "\\" + _userName;
				}

				string mac = _macAddress;
				if(mac == null || mac == ""){
					DirectorySearcher searcher = new DirectorySearcher(new DirectoryEntry("", user, _password));
					searcher.Filter = "(&(objectClass=computer)(cn=" + _machName + "))";
					SearchResult result = searcher.FindOne();
					byte[] guid = null;
					if(result != null)
						guid = (byte[])result.GetDirectoryEntry().Properties["netbootGUID"].Value;
					if(guid == null){
						MessageBox.Show("No MAC address is stored for " + _machName + ".", dlgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
						return;
					}
					mac = BitConverter.ToString(guid, guid.Length - 6);
				}
				mac = mac.Replace("-", "").Replace(":", "");

				byte[] packet = new byte[102];
				for(int i = 0; i < 102; i++)
					packet[i] = i < 6 ? (byte)0xFF : Convert.ToByte(mac.Substring((i - 6) % 6 * 2, 2), 16);

				string broadcast = Environment.GetEnvironmentVariable("WOL_BROADCAST");
				if(broadcast == null || broadcast == "")
					broadcast = "255.255.255.255";
				UdpClient client = new UdpClient();
				client.EnableBroadcast = true;
				client.Send(packet, packet.Length, new IPEndPoint(IPAddress.Parse(broadcast), 9));
				client.Close();

				MessageBox.Show("Wake On Lan packet sent to " + _machName + " (" + BitConverter.ToString(packet, 6, 6) + ").",
					"WinRadar WOL", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch(Exception ex){
				MessageBox.Show(ex.Message, dlgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
