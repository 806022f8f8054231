/*
 * Sends ICMP echo requests over a raw socket and writes ping-style replies and statistics into a
 * RichTextBox. In each round PingHost builds a packet with GetICMPPacket, which fills the fields
 * and gets its checksum from Serialize and CheckSum. PingHost then serializes the packet again
 * with the checksum in place, sends it, and waits for a reply whose identifier and sequence match.
 * Application.DoEvents runs between steps, so a UI handler can set the static Halt flag and stop
 * the loop. A count of zero keeps pinging until halted.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace WinRadar
{
	internal class Ping
	{
		private const int SOCKET_ERROR = -1;
		private const int ICMP_ECHO = 8;

		/// <summary>
		/// Mirrors the 8-byte ICMP header (type, code, checksum, identifier, sequence) followed by
		/// the payload; Serialize writes them in that order.
		/// </summary>
		public class IcmpPacket
		{
			public byte Type;
			public byte SubCode;
			public ushort CheckSum;
			public ushort Identifier;
			public ushort SequenceNumber;
			public byte[] Data;
		}

		/// <summary>
		/// Static, so shared by every PingHost call; PingHost clears it at the start, so setting
		/// Halt before a call has no effect.
		/// </summary>
		private static bool _halt = false;

		public static bool Halt
		{
			get { return _halt; }
			set { _halt = value; }
		}

		public static void PingHost(string strPingHost, int iPingBytes, uint lngPingCount, uint lngPingTimeout, RichTextBox rtxt)
		{
			IPHostEntry ipHE;
			IPHostEntry ipHELocal;
			int nBytes = 0;
			int nTick = 0;
			int nElapsed = 0;
			uint nSent = 0;
			bool infinite = false;

			//Generate a random ID
			Random generator = new Random();
			// Next(65535) yields 0 to 65534; the identifier ties replies to this call's requests.
			ushort intID = (ushort)generator.Next(65535);

			//Set the halt property to false
			_halt = false;

			try
			{
				ipHE = Dns.GetHostByName(strPingHost);
			}
			catch (Exception)
			{
				WriteLine("Unkown host " + strPingHost, rtxt);
				return;
			}

			// Only the first resolved address is pinged.
			IPEndPoint RecvEP = new IPEndPoint(ipHE.AddressList[0], 0);
			EndPoint ep = RecvEP;
			ipHELocal = Dns.GetHostByName(Dns.GetHostName());
			IPEndPoint sourceEP = new IPEndPoint(ipHELocal.AddressList[0], 0);
			// Starts as the local address only because ReceiveFrom needs an EndPoint to overwrite
			// with the reply's sender.
			EndPoint replyEP = sourceEP;

			string strStatus = string.Format("\nPinging {0} [{1}] with {2} bytes of data:\n", strPingHost, RecvEP.Address.ToString(), iPingBytes);
			WriteLine(strStatus, rtxt);
			if (lngPingCount == 0)
			{
				infinite = true;
			}
			long TotalSent = 0;
			long TotalReceived = 0;
			long TotalMS = 0;
			// Starting at the extremes lets the first reply set both the minimum and the maximum.
			int MinMS = int.MaxValue;
			int MaxMS = int.MinValue;
			ushort intSequence = 0;

			bool sendNext;
			do
			{
				bool bSuccess = false;
				Socket objSocket = new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Icmp);

				//Set the timeout for send and receive so that we can loop continusely until we get a response
				objSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, (int)lngPingTimeout);
				objSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, (int)lngPingTimeout);

				byte[] ReceiveBuffer = new byte[65535];

				nTick = Environment.TickCount;

				//Increment total sent counter.
				TotalSent++;

				IcmpPacket pingPacket = new IcmpPacket();
				// Post-increment: the packet carries the old value, which is why replies are
				// compared with intSequence - 1, taken as a ushort so that it wraps with it.
				if (!GetICMPPacket(pingPacket, intID, intSequence++, iPingBytes, rtxt))
				{
					WriteLine("Error in Making Packet" + Environment.NewLine, rtxt);
					return;
				}

				// 8 header bytes plus payload; e.g. 32 data bytes give a 40-byte packet.
				int iPacketSize = iPingBytes + 8;
				byte[] bytSend = new byte[iPacketSize];
				nBytes = Serialize(pingPacket, bytSend, iPacketSize, iPingBytes);
				if (nBytes == -1)
				{
					WriteLine("Error in Making Packet", rtxt);
					return;
				}

				//Send Packet
				nBytes = objSocket.SendTo(bytSend, iPacketSize, SocketFlags.None, ep);
				if (nBytes == SOCKET_ERROR)
				{
					WriteLine("Socket Error cannot Send Packet", rtxt);
				}

				//Get Reply
				nBytes = 0;
				int nStatus;
				while (!bSuccess)
				{
					try
					{
						// A receive timeout throws, which is reported as a timeout and ends this
						// round.
						nBytes = objSocket.ReceiveFrom(ReceiveBuffer, 65535, SocketFlags.None, ref replyEP);
					}
					catch
					{
						WriteLine("Request timed out.", rtxt);
						bSuccess = false;
						break;
					}

					Application.DoEvents();
					if (_halt)
					{
						break;
					}

					//Check that the sequence number and ID is what we expect.
					nStatus = ReceiveBuffer[25] * 256 + ReceiveBuffer[24];
					ushort intReceivedID = (ushort)nStatus;
					nStatus = ReceiveBuffer[27] * 256 + ReceiveBuffer[26];
					ushort intReceivedSeq = (ushort)nStatus;

					// A packet with any other identifier or sequence ends the round as a timeout
					// rather than waiting for another packet.
					if (intReceivedID != intID || intReceivedSeq != (ushort)(intSequence - 1))
					{
						WriteLine("Request timed out.", rtxt);
						bSuccess = false;
						break;
					}

					if (nBytes == SOCKET_ERROR)
					{
						WriteLine("Host not Responding", rtxt);
						bSuccess = false;
						break;
					}
					if (nBytes > 0)
					{
						bSuccess = true;
						nElapsed = Environment.TickCount - nTick;
						//Check timeout
						if (nElapsed > lngPingTimeout)
						{
							WriteLine("Request timed out.", rtxt);
							bSuccess = false;
							Thread.Sleep(TimeSpan.FromMilliseconds(1000));
							break;
						}

						if (nElapsed < 10)
						{
							// nBytes - 28 removes the 20-byte IP header and the 8-byte ICMP
							// header; e.g. 60 received bytes show as 32.
							WriteLine(string.Format("Reply from {0}: bytes: {1} time:<10ms ({2})", RecvEP.Address.ToString(), nBytes - 28, intReceivedSeq), rtxt);
							break;
						}

						WriteLine(string.Format("Reply from {0}: bytes: {1} time: {2}ms ({3})", RecvEP.Address.ToString(), nBytes - 28, nElapsed, intReceivedSeq), rtxt);
						break;
					}
				}

				// When halted, this round is not counted and the loop ends.
				sendNext = false;
				if (!_halt)
				{
					if (bSuccess)
					{
						TotalReceived++;
						TotalMS += nElapsed;
						if (nElapsed > MaxMS)
						{
							MaxMS = nElapsed;
						}
						if (nElapsed < MinMS)
						{
							MinMS = nElapsed;
						}
					}

					nSent++;
					Application.DoEvents();

					// The one-second pause comes only after a reply and only when another request
					// follows; after a timeout the next request goes out at once.
					if (bSuccess & (infinite | nSent < lngPingCount))
					{
						Thread.Sleep(TimeSpan.FromMilliseconds(1000));
					}

					objSocket.Shutdown(SocketShutdown.Both);
					objSocket.Close();

					sendNext = (infinite || nSent < lngPingCount) && !_halt;
				}
			} while (sendNext);

			Application.DoEvents();
			if (_halt)
			{
				WriteLine("User cancelled.", rtxt);
			}

			rtxt.Text = rtxt.Text + string.Format("\nPing statistics for {0}", RecvEP.Address.ToString());
			if (TotalSent == 0)
			{
				WriteLine(string.Format("    Packets: Sent = {0}, Received = {1}, Lost = {2} ({3}% loss),", TotalSent, TotalReceived, TotalSent - TotalReceived, 0), rtxt);
			}
			else
			{
				// Loss percent; e.g. 4 sent and 3 received give 25.
				WriteLine(string.Format("    Packets: Sent = {0}, Received = {1}, Lost = {2} ({3}% loss),", TotalSent, TotalReceived, TotalSent - TotalReceived, (double)(TotalSent - TotalReceived) / (double)TotalSent * 100), rtxt);
			}
			WriteLine("Approximate round trip times in milli-seconds:", rtxt);
			if (TotalReceived == 0)
			{
				WriteLine(string.Format("    Minimum = {0}ms, Maximum =  {1}ms, Average =  {2}ms", 0, 0, 0), rtxt);
			}
			else
			{
				// The average uses integer division; e.g. 95 ms over 3 replies shows 31.
				WriteLine(string.Format("    Minimum = {0}ms, Maximum =  {1}ms, Average =  {2}ms", MinMS, MaxMS, (int)(TotalMS / TotalReceived)), rtxt);
			}
		}

		/// <summary>
		/// Sets the header fields, fills the payload with '#', and serializes with the checksum
		/// still zero. It sums those bytes into CheckSum and stores the result in PingPacket, so
		/// the caller must serialize again to send it.
		/// </summary>
		public static bool GetICMPPacket(IcmpPacket PingPacket, ushort Identifier, ushort SequenceNumber, int PingBytes, RichTextBox rtxt)
		{
			int PacketSize = 0;
			PingPacket.Type = ICMP_ECHO;
			PingPacket.SubCode = 0;
			PingPacket.CheckSum = 0;
			PingPacket.Identifier = Identifier;
			PingPacket.SequenceNumber = SequenceNumber;
			PingPacket.Data = new byte[PingBytes];
			int i;
			for (i = 0; i < PingBytes; i++)
			{
				PingPacket.Data[i] = (byte)'#';
			}

			PacketSize = PingBytes + 8;
			// An odd size gets one zero byte of padding, so the last word can be read whole.
			byte[] Buffer = new byte[PacketSize + PacketSize % 2];
			int serializedSize = Serialize(PingPacket, Buffer, PacketSize, PingBytes);
			if (serializedSize == -1)
			{
				WriteLine("Error in Making Packet", rtxt);
				return false;
			}
			// Word count rounds up; e.g. 41 bytes give 21 words, the last one taking the padding
			// byte.
			ushort[] words = new ushort[Convert.ToInt32(Math.Ceiling(Convert.ToDouble(serializedSize) / 2))];
			int offset = 0;

			for (i = 0; i < words.Length; i++)
			{
				words[i] = BitConverter.ToUInt16(Buffer, offset);
				offset += 2;
			}

			// Words are read with BitConverter and Serialize writes the checksum with BitConverter
			// too, so both use the same byte order.
			PingPacket.CheckSum = CheckSum(words);
			return true;
		}

		/// <summary>
		/// Copies the type, code, checksum, identifier and sequence into Buffer from offset 0, in
		/// machine byte order, followed by PingData payload bytes. It returns the count written, or
		/// -1 when that differs from PacketSize, which must equal PingData + 8. Buffer may be
		/// longer.
		/// </summary>
		public static int Serialize(IcmpPacket ThisPacket, byte[] Buffer, int PacketSize, int PingData)
		{
			int i = 0;
			byte[] bytType = new byte[1];
			bytType[0] = ThisPacket.Type;

			byte[] bytSubcode = new byte[1];
			bytSubcode[0] = ThisPacket.SubCode;

			byte[] bytChkSum = BitConverter.GetBytes(ThisPacket.CheckSum);

			byte[] bytID = BitConverter.GetBytes(ThisPacket.Identifier);

			byte[] bytSeq = BitConverter.GetBytes(ThisPacket.SequenceNumber);

			Array.Copy(bytType, 0, Buffer, i, bytType.Length);
			i += bytType.Length;

			Array.Copy(bytSubcode, 0, Buffer, i, bytSubcode.Length);
			i += bytSubcode.Length;

			Array.Copy(bytChkSum, 0, Buffer, i, bytChkSum.Length);
			i += bytChkSum.Length;

			Array.Copy(bytID, 0, Buffer, i, bytID.Length);
			i += bytID.Length;

			Array.Copy(bytSeq, 0, Buffer, i, bytSeq.Length);
			i += bytSeq.Length;

			Array.Copy(ThisPacket.Data, 0, Buffer, i, PingData);
			i += PingData;

			if (i != PacketSize)
			{
				return -1;
			}

			return i;
		}

		/// <summary>
		/// Adds all words as an int, folds the carries above 16 bits back into the low half twice,
		/// and returns the complement. E.g. 0x2FFFF folds to 0x10001, then to 0x10002, and returns
		/// 0xFFFD.
		/// </summary>
		public static ushort CheckSum(ushort[] BufferToChecksum)
		{
			int sum = 0;
			for (uint index = 0; index < BufferToChecksum.Length; index++)
			{
				sum += Convert.ToInt32(BufferToChecksum[index]);
			}
			sum = (sum >> 16) + (sum & 65535);
			sum += (sum >> 16);
			return (ushort)~sum;
		}

		/// <summary>
		/// Appends the text and moves the caret to the end. Update repaints at once, so lines
		/// appear while PingHost is still looping.
		/// </summary>
		private static void WriteLine(string s, RichTextBox r)
		{
			r.Text = r.Text + s + Environment.NewLine;
			r.SelectionStart = r.TextLength;
			r.Update();
		}
	}
}
