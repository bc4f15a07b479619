using System;
using System.Net;
using System.Net.Sockets;
using homegrown.util;

namespace homegrown.net
{
#region class "IcmpPacket"
	/// <summary>
	/// Fields of an ICMP header plus payload. Serialize lays them out as type, code, checksum,
	/// identifier and sequence, followed by the data.
	/// </summary>
	public class IcmpPacket
	{
		private byte type;
		private byte subCode;
		private UInt16 checkSum;
		private UInt16 identifier;
		private UInt16 sequenceNumber;
		private byte[] data;
		
		public IcmpPacket()
		{
		}
		
		public byte Type
		{
			get 
			{ 
				return type;
			}
			set 
			{
				type = value;
			}
		}
		
		public byte SubCode
		{
			get 
			{ 
				return subCode;
			}
			set 
			{
				subCode = value;
			}
		}
		
		public UInt16 CheckSum
		{
			get 
			{ 
				return checkSum;
			}
			set 
			{
				checkSum = value;
			}
		}
		
		public UInt16 Identifier
		{
			get 
			{ 
				return identifier;
			}
			set 
			{
				identifier = value;
			}
		}
		
		public UInt16 SequenceNumber
		{
			get 
			{ 
				return sequenceNumber;
			}
			set 
			{ 
				sequenceNumber = value;
			}
		}
		
		public byte[] Data
		{
			get 
			{ 
				return data;
			}
			set 
			{ 
				data = value;
			}
		}
	}
#endregion
	
#region class "Ping"
	public class Ping
	{
		public const int SOCKET_ERROR = -1;
		public const int ICMP_ECHO = 8;
		
		private int timeOut = 1000;
	
		public Ping()
		{
		}
		
		private  delegate System.Net.IPHostEntry GetHostEntryHandler( string ip );

		/// <summary>
		/// Runs Dns.GetHostEntry on a delegate thread and returns null if it does not finish within
		/// timeout milliseconds. The lookup keeps running in the background after a timeout.
		/// </summary>
		private IPHostEntry resolveDns(string ip, int timeout)
		{
			GetHostEntryHandler cb = new GetHostEntryHandler(Dns.GetHostEntry);

			IAsyncResult result = cb.BeginInvoke(ip, null, null);
			
			if ( result.AsyncWaitHandle.WaitOne( timeout, false ) )
			{
				return cb.EndInvoke( result );
			}
			
			return null;
		}
		
		private static IPAddress firstIPv4(IPAddress[] list)
		{
			foreach (IPAddress a in list)
			{
				if (a.AddressFamily == AddressFamily.InterNetwork)
				{
					return a;
				}
			}
			return list[0];
		}
		
		public int TimeOut
		{
			get 
			{ 
				return timeOut;
			}
			set 
			{
				timeOut = value;
			}
		}
		
		public PingState State
		{
			get 
			{ 
				return state;
			}
		}
		
		/// <summary>
		/// The result is reported through State rather than a return value. A raw ICMP socket
		/// usually needs administrator rights, and otherwise fails into Unknown.
		/// </summary>
		public void PingHost(string host)
		{
			Socket socket = null;
			try
			{
				if (StringUtil.IsEmpty(host))
				{
					state = PingState.HostNotFound;
					return;
				}
				
				int nBytes = 0;
				int dwStart = 0;
				IPHostEntry hostEntry;
				IPHostEntry localHost;
				
				state = PingState.Unknown;
				
				// The socket is closed in the finally block on every return path.
				socket = new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Icmp);
	
				// Set the timeout for send call to timeout
				socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, timeOut);
				// Set the timeout for receive call to timeout
				socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, timeOut);
				
				// Fill in host information
				try
				{
					// DNS resolution is always capped at 1000 ms, independent of TimeOut.
					hostEntry = resolveDns(host, 1000);
					if (hostEntry == null)
					{
						state = PingState.HostNotResolved;
						return;
					}
				}
				catch (Exception)
				{
					state = PingState.HostNotFound;
					return;
				}
				IPEndPoint ipepServer = new IPEndPoint(firstIPv4(hostEntry.AddressList), 0);
				EndPoint epServer = ipepServer;
				
				// Get host address and create an end point that represents
				// the host.  Port Number doesn't matter in the IPE.
				string strHostName = Dns.GetHostName();
				localHost = Dns.GetHostEntry(strHostName);
				IPEndPoint ipepLocalServer = new IPEndPoint(IPAddress.Any, 0);
				EndPoint epFrom = ipepLocalServer;
	
				int nPacketSize = 0;
				IcmpPacket icmpPacket = new IcmpPacket();
				icmpPacket.Type = ICMP_ECHO;	// Setting Echo request
				icmpPacket.SubCode = 0;
				UInt16 u = Convert.ToUInt16(0);
				icmpPacket.CheckSum = u;
				u = Convert.ToUInt16(45);
				icmpPacket.Identifier  = u;
				
				u = Convert.ToUInt16(0);
				icmpPacket.SequenceNumber = u;
				int nPingData = 32;		// ping data length
				icmpPacket.Data = new Byte[nPingData];
				// Initilaize the byte array
				int i = 0;
				for (i = 0; i < nPingData; i++)
				{ 
					icmpPacket.Data[i] = (byte) '#';
				}

				// An 8-byte header plus a 32-byte payload gives 40 bytes.
				nPacketSize = nPingData + 8;
				Byte[] icmp_pkt_buffer = new Byte[nPacketSize];
				int Index = 0;
				Index = Serialize(icmpPacket, icmp_pkt_buffer, nPacketSize, nPingData);
				if (Index == -1)
				{
					state = PingState.PacketCreationFailed;
					return;
				}
				
				// now get the checksum
				double double_length = Convert.ToDouble(Index);
				// The packet is summed as 16-bit words. 40 bytes gives 20 words, and rounding up
				// covers an odd length.
				Double dtemp = Math.Ceiling(double_length / 2);
				int cksum_buffer_length = Convert.ToInt32(dtemp);
				UInt16[] cksum_buffer = new UInt16[cksum_buffer_length];
				int j = 0;
				for (i = 0; i < cksum_buffer_length; i++)
				{
					// Words are read in machine byte order. The sum and its complement are taken
					// the same way and written back with BitConverter, so the checksum stays
					// consistent with the layout.
					cksum_buffer[i] = BitConverter.ToUInt16(icmp_pkt_buffer, j);
					j += 2;
				}
				UInt16 u_cksum = checksum(cksum_buffer, cksum_buffer_length);
				icmpPacket.CheckSum = u_cksum;

				// Now that you have the checksum, serialize the packet again
				Byte[] sendbuf = new Byte[nPacketSize];
				// The first buffer was serialised with checksum 0. This second pass writes the
				// computed checksum into the buffer that is sent.
				Index = Serialize(icmpPacket, sendbuf, nPacketSize, nPingData);

				if (Index == -1)
				{
					state = PingState.PacketCreationFailed;
					return;
				}

				dwStart = Environment.TickCount;						// Start timing
				if ((nBytes = socket.SendTo(sendbuf, nPacketSize, 0, epServer)) == SOCKET_ERROR)
				{
					state = PingState.PacketSendFailed;
					return;
				}
				
				Byte[] ReceiveBuffer = new Byte[256];						// Initialize the buffers
				nBytes = 0;
				bool bReceive = false;
				int dwTime = 0;
				while(!bReceive)											// Receive will block until it gets 32 bytes
				{
					try
					{
						// Only an echo reply carrying our identifier counts as success;
						// other ICMP packets are skipped.
						nBytes = socket.ReceiveFrom(ReceiveBuffer, 256, 0, ref epFrom);
						if(nBytes == SOCKET_ERROR)
						{
							state = PingState.HostNotResponding;
							return;
						}
						if(nBytes > 0)
						{
							int ihl = (ReceiveBuffer[0] & 0x0F) * 4;
							if (nBytes >= ihl + 8 && ReceiveBuffer[ihl] == 0
								&& BitConverter.ToUInt16(ReceiveBuffer, ihl + 4) == icmpPacket.Identifier)
							{
								state = PingState.OK;
								return;
							}
						}
					}
					catch {}
	
					// TickCount wraps after about 24.9 days of uptime, and the difference then
					// turns negative.
					dwTime = Environment.TickCount - dwStart;				// Time it and bail if it exceeds
					if(dwTime > timeOut)									// timeout
					{
						state = PingState.Timeout;
						return;
					}
				}
				
				socket.Close();	
			}
			catch
			{
				state = PingState.Unknown;
			}
			finally
			{
				if (socket != null)
				{
					socket.Close();
				}
			}
		}
		
		// Method to serialize an instance of IcmpPacket class
		public static int Serialize(IcmpPacket packet, Byte[] Buffer, int PacketSize, int PingData)
		{    
			int Index = 0;
			int i_serialize_count = 0;

			// First convert all the elements to Byte arrays
			Byte[] b_type = new Byte[1];
			b_type[0] = packet.Type;
			Byte[] b_code = new Byte[1];
			b_code[0] = packet.SubCode;
			Byte[] b_cksum = BitConverter.GetBytes(packet.CheckSum);
			Byte[] b_id = BitConverter.GetBytes(packet.Identifier);
			Byte[] b_seq = BitConverter.GetBytes(packet.SequenceNumber);
		 
			// Copy the bytes into buffer
			Array.Copy(b_type, 0, Buffer, Index, b_type.Length);
			Index += b_type.Length;
			Array.Copy(b_code, 0, Buffer, Index, b_code.Length);
			Index += b_code.Length;
			Array.Copy(b_cksum, 0, Buffer, Index, b_cksum.Length);
			Index += b_cksum.Length; 
			Array.Copy(b_id, 0, Buffer, Index, b_id.Length);
			Index += b_id.Length; 
			Array.Copy(b_seq, 0, Buffer, Index, b_seq.Length);
			Index += b_seq.Length; 

			// Copy the data into the packet
			Array.Copy(packet.Data, 0, Buffer, Index, PingData);
			Index += PingData;
		
			// Note that newly created packet 'Buffer' can be used here
			// to calculate checksum. But that would be unnecessarily
			// complicated step as we will have to extract bytes and 
			// then insert checksum. Instead the serialization is split
			// into two passes: 
			// 1. In the first pass, checksum is calculated on serialized
			//    data. buffer is discarded after checksum calculation
			// 2. In the second pass, the process is repeated and after 
			//    calculating the checksum value is inserted into buffer
			//    which is actually sent on the network.

			if(Index != PacketSize)
			{
				i_serialize_count = -1; 
				return i_serialize_count;
			}

			i_serialize_count = Index;

			return i_serialize_count;
		} 

		// Method to calculate the checksum
		public static UInt16 checksum(UInt16[] buffer, int size)
		{
			int cksum = 0;
			int counter = 0;
			while( size > 0 )
			{
				cksum += Convert.ToInt32(buffer[counter]);
				counter += 1;
				size -=1;
			}
			cksum = (cksum >> 16) + (cksum & 0xffff);
			cksum += (cksum >> 16);
			UInt16 answer = (UInt16)~cksum;

			return answer;
		} 
		
		private PingState state;
	}
#endregion
}
