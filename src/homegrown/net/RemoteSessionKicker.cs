/*
 * Relays session kicks between servers. Kicking a user here sends a signed list of user ids to
 * every configured peer, and each list received from a peer raises ShouldBeKicked once per id.
 * Each peer has an EndpointSender that queues ids and sends them in batches of up to 128, over one
 * TCP connection at a time, then reads a two-byte status. Incoming connections are accepted one at
 * a time and refused unless their address is a configured peer; an allowed one goes to a
 * SocketHandler, which reads the header, ids, hash length and hash in that order. Both sides hash
 * the nonce, count and ids followed by the shared key with SHA-256, so a message counts only if
 * the peer holds the same key.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

using homegrown.text;
using homegrown.xml;

namespace homegrown.net {
	/// <summary>
	/// Signature of ShouldBeKicked handlers; the args carry the user id and a reason text naming
	/// the server the kick came from.
	/// </summary>
	public delegate void SessionShouldBeKickedEventHandler(object sender, SessionKickedEventArgs args);

	public class RemoteSessionKicker : IRemoteSessionKicker {
		/// <summary>
		/// Size of each incoming connection's receive buffer, and also the upper bound accepted for
		/// an incoming hash length.
		/// </summary>
		private const int BufferSize = 4096;
		/// <summary>
		/// Byte width of the count, id and hash-length fields, which are written and read with
		/// BitConverter in the host's byte order.
		/// </summary>
		private const int Int32Size = 4;

		/// <summary>
		/// First four bytes of every request; a received header that differs in any of them is
		/// answered with 500.
		/// </summary>
		private static readonly byte[] HeaderMagickNumbers = new byte[] {0x23, 0xd3, 0x24, 0xe5};

		private readonly TcpListener listener;
		/// <summary>
		/// Addresses of the configured peers; incoming connections are allowed by address alone,
		/// whatever their source port.
		/// </summary>
		private readonly ArrayList clusterIPAddresses;
		/// <summary>
		/// One EndpointSender per configured peer, in configuration order.
		/// </summary>
		private readonly ArrayList clusterEndpointSenders;
		private readonly string sharedKey;
		private readonly Logger logger;
		/// <summary>
		/// Shared by all EndpointSenders to fill the 8-byte nonce of each request.
		/// </summary>
		private readonly RandomNumberGenerator randomNumberGenerator;

		/// <summary>
		/// Set by Stop; volatile because accept and receive callbacks on other threads read it to
		/// stop accepting and to close open connections.
		/// </summary>
		private volatile bool stop;

		private readonly int receiveTimeout = 500;
		private readonly int sendTimeout = 100;

		public event SessionShouldBeKickedEventHandler ShouldBeKicked;

		/// <summary>
		/// Primary constructor; the others chain into it. A failing permission demand, or an item
		/// in remoteIPEndPoints that is not an IPEndPoint, throws out of it.
		/// </summary>
		public RemoteSessionKicker(IPEndPoint listenEndPoint, IList remoteIPEndPoints, string sharedKey, Logger logger, int receiveTimeout, int sendTimeout) {
			this.listener = new TcpListener(listenEndPoint);
			this.clusterIPAddresses = new ArrayList();
			this.clusterEndpointSenders = new ArrayList();
			this.sharedKey = sharedKey;
			this.logger = logger;
			this.receiveTimeout = receiveTimeout;
			this.sendTimeout = sendTimeout;
			this.randomNumberGenerator = new RNGCryptoServiceProvider();

			foreach(IPEndPoint remoteIPEndPoint in remoteIPEndPoints) {
				// Each peer must pass a TCP connect permission demand for its address and port
				// before it is added.
				SocketPermission socketPermission = new SocketPermission(NetworkAccess.Connect, TransportType.Tcp, remoteIPEndPoint.Address.ToString(), remoteIPEndPoint.Port);
				socketPermission.Demand();
				this.clusterIPAddresses.Add(remoteIPEndPoint.Address);
				EndpointSender endpointSender = new EndpointSender(remoteIPEndPoint, this.randomNumberGenerator, this.logger, sharedKey, this.receiveTimeout, this.sendTimeout);
				this.clusterEndpointSenders.Add(endpointSender);
			}
			logger.Log("RemoteSessionKicker: Initialized", LoggerLevel.Message);
		}
	
		/// <summary>
		/// Uses 1000 ms for both the receive and the send timeout.
		/// </summary>
		public RemoteSessionKicker(ConfigElement config, Logger logger) : this(config, logger, 1000, 1000) {
		}

		/// <summary>
		/// Reads the bindAddress, port and sharedKey attributes plus the remote child elements; a
		/// missing or malformed address or port throws from the parse calls.
		/// </summary>
		public RemoteSessionKicker(ConfigElement config, Logger logger, int receiveTimeout, int sendTimeout) : this(ListenEndPointFromConfiguration(config), RemoteEndPointsFromConfiguration(config), config.GetAttribute("sharedKey"), logger, receiveTimeout, sendTimeout) {
		}

		private static IPEndPoint ListenEndPointFromConfiguration(ConfigElement config) {
			string bindAddress = config.GetAttribute("bindAddress");
			string portAsString = config.GetAttribute("port");
			return new IPEndPoint(IPAddress.Parse(bindAddress), int.Parse(portAsString));
		}

		private static IList RemoteEndPointsFromConfiguration(ConfigElement config) {
			string portAsString = config.GetAttribute("port");
			int defaultPort = int.Parse(portAsString);

			ArrayList list = new ArrayList();
			foreach(Element remote in config.SelectElements("remote")) {
				IPAddress ip = IPAddress.Parse(remote.Text);
				IPEndPoint ipEndPoint = new IPEndPoint(ip, remote.HasAttribute("port") ? int.Parse(remote.GetAttribute("port")) : defaultPort);
				list.Add(ipEndPoint);
			}
			return list;
		}

		public int SendTimeout {
			get { return this.sendTimeout; }
		}

		public int ReceiveTimeout {
			get { return this.receiveTimeout; }
		}

		public void Start() {
			// With no peers configured nothing listens, though SendKickUser still runs over an
			// empty sender list.
			if(this.clusterIPAddresses.Count > 0) {
				this.listener.Start();
				this.listener.BeginAcceptSocket(OnAccept, null);
				logger.Log("RemoteSessionKicker: Started", LoggerLevel.Message);
			}
		}

		/// <summary>
		/// Runs as a callback for each accepted connection; after Stop it returns without ending
		/// the accept.
		/// </summary>
		private void OnAccept(IAsyncResult ar) {
			Socket socket = null;
			try {
				if(this.stop) return;
				
				socket = this.listener.EndAcceptSocket(ar);
				socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, this.SendTimeout);
				socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, this.ReceiveTimeout);

				IPEndPoint endpoint = (IPEndPoint)socket.RemoteEndPoint;
				logger.Log(string.Format("RemoteSessionKicker: New connection from ip-address {0}", endpoint.Address), LoggerLevel.Debug);
				
				// Contains compares IPAddress values with Equals, so a peer is matched by its
				// address only.
				if(!this.clusterIPAddresses.Contains(endpoint.Address)) {
					logger.Log(string.Format("Attempted connection from ip-address {0} blocked", endpoint.Address), LoggerLevel.Warning);
					socket.Close();
					return;
				}

				// The handler is not stored anywhere; it stays reachable through its pending
				// receive callbacks.
				new SocketHandler(this, socket, endpoint, logger, this.sharedKey);
			} catch(System.Threading.ThreadAbortException) {
			} catch(Exception ex) {
				logger.Log(ex);
				// A connection that failed before it was handed off is closed.
				if(socket != null) {
					socket.Close();
				}
			} finally {
				// The next accept is only started after this one is handed off, blocked or failed,
				// so one accept is pending at a time.
				try {
					if(!this.stop) {
						this.listener.BeginAcceptSocket(OnAccept, null);
					}
				} catch(Exception ex) {
					logger.Log(ex);
				}
			}
		}

		/// <summary>
		/// Reads one request from an accepted socket as a chain of asynchronous receives, advancing
		/// SocketHandlerState after each part. It answers with a two-byte status: 200 after the
		/// kicks are raised, 403 on a bad hash, 500 on wrong leading bytes, and 501 on a count or
		/// hash length over its limit. Every path ends by closing the socket, either directly on
		/// error or from OnSend.
		/// </summary>
		private class SocketHandler {
			private readonly RemoteSessionKicker remoteSessionKicker;
			private readonly Socket socket;
			private readonly IPEndPoint endpoint;
			private readonly Logger logger;
			private readonly string sharedKey;

			/// <summary>
			/// Reused for each part: every step reads its part from offset 0 and resets
			/// bufferFilled before asking for the next part.
			/// </summary>
			private readonly byte[] buffer;
			private readonly ArrayList userIds;
			/// <summary>
			/// Fed incrementally with the nonce, the count and each id as they arrive; the shared
			/// key finishes it in OnReadingHash.
			/// </summary>
			private readonly SHA256Managed sha;

			private enum SocketHandlerState {
				Init, HeaderRead, PayloadRead, HashLengthRead
			}

			/// <summary>
			/// The part just completed; Init means the 16-byte header is still being read.
			/// </summary>
			private SocketHandlerState state;
			/// <summary>
			/// Bytes of the current part received so far.
			/// </summary>
			private int bufferFilled;
			private int payloadCount;
			private int hashLength;

			public SocketHandler(RemoteSessionKicker remoteSessionKicker, Socket socket, IPEndPoint endpoint, Logger logger, string sharedKey) {
				this.remoteSessionKicker = remoteSessionKicker;
				this.socket = socket;
				this.endpoint = endpoint;
				this.logger = logger;
				this.sharedKey = sharedKey;

				this.buffer = new byte[BufferSize];
				this.userIds = new ArrayList();
				this.sha = new SHA256Managed();
				this.state = SocketHandlerState.Init;
				this.bufferFilled = 0;
				// The first receive asks for the 16-byte header: 4 leading bytes, 8 nonce bytes
				// and a 4-byte id count.
				this.socket.BeginReceive(this.buffer, 0, 16, SocketFlags.None, OnReceive, null);
			}
	
			/// <summary>
			/// Adds bytesRead to the running total, then lets the handler for the current state
			/// decide whether its part is complete or another receive is needed.
			/// </summary>
			private void OnReceive(IAsyncResult ar) {
				try {
					int bytesRead = this.socket.EndReceive(ar);
					this.bufferFilled += bytesRead;

					// A zero-byte read with nothing left to read means the peer closed; a read that
					// asked for zero bytes (a count of 0) comes back with the peer still open.
					if(this.remoteSessionKicker.stop || (bytesRead == 0 && this.socket.Poll(0, SelectMode.SelectRead) && this.socket.Available == 0)) {
						this.socket.Close();
						return;
					}

					switch(this.state) {
						case SocketHandlerState.Init:
							this.OnReadingHeader();
							break;
						case SocketHandlerState.HeaderRead:
							this.OnReadingPayload();
							break;
						case SocketHandlerState.PayloadRead:
							this.OnReadingHashLength();
							break;
						case SocketHandlerState.HashLengthRead:
							this.OnReadingHash();
							break;
					}
				} catch(Exception ex) {
					logger.Log(ex);
					this.socket.Close();
				}
			}

			/// <summary>
			/// Last step: once hashLength bytes are in, compares them with the SHA-256 of nonce,
			/// count, ids and the UTF-8 shared key.
			/// </summary>
			private void OnReadingHash() {
				try {
					// See if we're all read
					if(this.bufferFilled < this.hashLength) {
						// Asks for up to four more bytes per round until hashLength bytes have
						// arrived.
						this.socket.BeginReceive(this.buffer, this.bufferFilled, 4, SocketFlags.None, OnReceive, null);
						return;
					} 
				
					// Compute local hash
					byte[] sessionKeyBytes = Encoding.UTF8.GetBytes(this.sharedKey);		
					this.sha.TransformFinalBlock(sessionKeyBytes, 0, sessionKeyBytes.Length);

					// Authenticate it
					if(this.hashLength != this.sha.Hash.Length || !AreEqual(this.sha.Hash, this.buffer, 0, this.hashLength)) {
						byte[] forbiddenBytes = BitConverter.GetBytes((short)403);
						this.socket.BeginSend(forbiddenBytes, 0, forbiddenBytes.Length, SocketFlags.None, OnSend, null);
						return;
					}

					// Ids are raised in the order received, one event per id, on this callback
					// thread.
					foreach(int userId in this.userIds) {
						this.remoteSessionKicker.OnShouldBeKicked(new SessionKickedEventArgs(userId, string.Format("Login on server '{0}'", this.endpoint.Address)));
					}
					
					byte[] okHashBytes = BitConverter.GetBytes((short)200);
					this.socket.BeginSend(okHashBytes, 0, okHashBytes.Length, SocketFlags.None, OnSend, null);
				} catch(Exception ex) {
					logger.Log(ex);
					this.socket.Close();
				}
			}

			/// <summary>
			/// Reads the 4-byte hash length that follows the ids.
			/// </summary>
			private void OnReadingHashLength() {
				try {
					// See if we're all read
					if(this.bufferFilled < Int32Size) {
						this.socket.BeginReceive(this.buffer, this.bufferFilled, Int32Size - this.bufferFilled, SocketFlags.None, OnReceive, null);
						return;
					} else {
						this.hashLength = BitConverter.ToInt32(this.buffer, 0);
						// Limited to BufferSize so the hash fits in the buffer; larger values get
						// 501.
						if(this.hashLength > BufferSize) {
							byte[] longHashBytes = BitConverter.GetBytes((short)501);
							this.socket.BeginSend(longHashBytes, 0, longHashBytes.Length, SocketFlags.None, OnSend, null);
							return;
						}

						// Assume all read, so just rewind
						this.bufferFilled = 0;
						this.state = SocketHandlerState.HashLengthRead;
						this.socket.BeginReceive(this.buffer, this.bufferFilled, this.hashLength, SocketFlags.None, OnReceive, null);
					}
				} catch(Exception ex) {
					logger.Log(ex);
					this.socket.Close();
				}
			}

			/// <summary>
			/// Reads payloadCount ids of 4 bytes each; a count of 0 passes the length check at once
			/// and adds nothing.
			/// </summary>
			private void OnReadingPayload() {
				try {
					const int int32Size = 4;

					// See if we're all ready
					if(this.bufferFilled < this.payloadCount * int32Size) {
						this.socket.BeginReceive(this.buffer, this.bufferFilled, this.payloadCount * int32Size - this.bufferFilled, SocketFlags.None, OnReceive, null);
						return;
					}

					// Ok, all read, so gather id's and update hash
					for(int i = 0; i < this.payloadCount; i++) {
						int offset = i * int32Size;
						int id = BitConverter.ToInt32(this.buffer, offset);
						this.userIds.Add(id);
						// Each id's bytes go into the hash as received, in the same order
						// CreateRequest hashed them.
						this.sha.TransformBlock(this.buffer, offset, int32Size, this.buffer, offset);
					}

					// Assume all read, so just rewind
					this.bufferFilled = 0;
					this.state = SocketHandlerState.PayloadRead;
					this.socket.BeginReceive(this.buffer, this.bufferFilled, Int32Size, SocketFlags.None, OnReceive, null);
				} catch(Exception ex) {
					logger.Log(ex);
					this.socket.Close();
				}
			}

			/// <summary>
			/// Checks the leading bytes, feeds the nonce and count to the hash, and validates the
			/// count.
			/// </summary>
			private void OnReadingHeader() {
				try {
					// See if we're all read
					if(this.bufferFilled < 16) {
						this.socket.BeginReceive(this.buffer, this.bufferFilled, 16 - this.bufferFilled, SocketFlags.None, OnReceive, null);
						return;
					}
					byte[] headerBytes = this.buffer;
					if(headerBytes[0] != HeaderMagickNumbers[0] || headerBytes[1] != HeaderMagickNumbers[1] || headerBytes[2] != HeaderMagickNumbers[2] || headerBytes[3] != HeaderMagickNumbers[3]) {
						// Header magick numbers are wrong
						byte[] badStartBytes = BitConverter.GetBytes((short)500);
						this.socket.BeginSend(badStartBytes, 0, badStartBytes.Length, SocketFlags.None, OnSend, null);
						return;
					}

					// Update hash
					this.sha.TransformBlock(headerBytes, 4, 8, headerBytes, 4);
					this.sha.TransformBlock(headerBytes, 12, 4, headerBytes, 12);

					this.payloadCount = BitConverter.ToInt32(headerBytes, 12);

					// At most 236 ids (944 bytes) are accepted per request; EndpointSender sends
					// at most 128.
					int max = 236;
					if(this.payloadCount > max) {
						byte[] badLengthBytes = BitConverter.GetBytes((short)501);
						this.socket.BeginSend(badLengthBytes, 0, badLengthBytes.Length, SocketFlags.None, OnSend, null);
						return;
					}
					this.state = SocketHandlerState.HeaderRead;
					this.bufferFilled = 0;
					this.socket.BeginReceive(this.buffer, 0, Int32Size * this.payloadCount, SocketFlags.None, OnReceive, null);
				} catch(Exception ex) {
					logger.Log(ex);
					this.socket.Close();
				}
			}

			/// <summary>
			/// Ends every status reply: waits 200 ms after the send completes, then closes the
			/// socket if it is still connected.
			/// </summary>
			private void OnSend(IAsyncResult ar) {
				try {
					this.socket.EndSend(ar);
					System.Threading.Thread.Sleep(200);
					if(this.socket.Connected) 
						this.socket.Close();
				} catch(Exception ex) {
					logger.Log(ex);
				}
			}
		}

		/// <summary>
		/// Compares a and b at the same indices, from offset to offset+length-1. Returns false if
		/// either array is too short, and true for two nulls or a zero length.
		/// </summary>
		private static bool AreEqual(byte[] a, byte[] b, int offset, int length) {
			if(a == null && b == null) return true;
			if(a == null || b == null) return false;

			int max = offset + length;
			if(max > a.Length) return false;
			if(max > b.Length) return false;

			for(int i = offset; i < max; i++) {
				if(a[i] != b[i]) return false;
			}
			return true;
		}

		/// <summary>
		/// Setting stop first makes in-flight accept and receive callbacks close rather than
		/// continue; EndpointSenders are not stopped.
		/// </summary>
		public void Stop() {
			this.stop = true;
			this.listener.Stop();
			logger.Log("RemoteSessionKicker: Stopped", LoggerLevel.Message);
		}

		/// <summary>
		/// Throws FormatException from int.Parse when userId is not a decimal integer.
		/// </summary>
		public void SendKickUser(string userId) {
			this.SendKickUser(int.Parse(userId));
		}

		/// <remarks>Only attempts to send the same message once</remarks>
		public void SendKickUser(int userId) {
			// A failure for one peer is logged and does not stop queuing for the rest.
			foreach(EndpointSender endpointSender in this.clusterEndpointSenders) {
				try {
					endpointSender.EnqueueKick(userId);
				} catch(Exception x) {
					this.logger.Log("RemoteSessionKicker:", x);
				}
			}
		}

		/// <summary>
		/// Invoked from SocketHandler for each authenticated id.
		/// </summary>
		protected virtual void OnShouldBeKicked(SessionKickedEventArgs args) {
			if(this.ShouldBeKicked != null) {
				this.ShouldBeKicked(this, args);
			}
		}

		/// <summary>
		/// Sends queued kicks to one peer. Working means a connect, write and read round is in
		/// progress; only the caller that moves the state from Idle to Working starts a round, so
		/// at most one connection to the peer is open at a time.
		/// </summary>
		private class EndpointSender {
			private enum EndpointSenderState {
				Idle, Working
			}

			private readonly IPEndPoint remoteEndPoint;
			private readonly RandomNumberGenerator randomNumberGenerator;
			private readonly Logger logger;
			private readonly string sharedKey;
			private readonly int receiveTimeout;
			private readonly int sendTimeout;

			/// <summary>
			/// Ids waiting to be sent, guarded by syncRootQueue; syncRoot guards state.
			/// </summary>
			private readonly Queue sendQueue;
			private readonly byte[] responseBuffer;
			private readonly object syncRootQueue;
			private readonly object syncRoot;

			private EndpointSenderState state;
			private TcpClient tcpClient;
			private Stream stream;
	
			public EndpointSender(IPEndPoint remoteEndPoint, RandomNumberGenerator randomNumberGenerator, Logger logger, string sharedKey, int receiveTimeout, int sendTimeout) {
				this.remoteEndPoint = remoteEndPoint;
				this.randomNumberGenerator = randomNumberGenerator;
				this.logger = logger;
				this.sharedKey = sharedKey;
				this.receiveTimeout = receiveTimeout;
				this.sendTimeout = sendTimeout;

				this.sendQueue = new Queue(100);
				// Holds the peer's two-byte status reply.
				this.responseBuffer = new byte[2];
				syncRootQueue = new object();
				syncRoot = new object();
			}

			public void EnqueueKick(int id) {
				lock(this.syncRootQueue) {
					this.sendQueue.Enqueue(id);
				}
				TrySending();
			}
			
			/// <summary>
			/// Claims the Working state first, then checks the queue; with nothing queued it
			/// returns the state to Idle without connecting.
			/// </summary>
			private void TrySending() {
				bool shouldConnect = false;
				bool hasKicks = false;
				lock(this.syncRoot) {
					if(this.state == EndpointSenderState.Idle) {
						this.state = EndpointSenderState.Working;
						shouldConnect = true;
					}
				}

				lock(this.syncRootQueue) {
					hasKicks = this.sendQueue.Count > 0;
				}

				if(shouldConnect && hasKicks) {
					this.Connect();
				} else if(shouldConnect) {
					lock(this.syncRoot) {
						this.state = EndpointSenderState.Idle;
					}
				}
			}

			/// <summary>
			/// Each round uses a new TcpClient. On failure here, in OnConnect or in OnWrite the
			/// state returns to Idle, and ids not yet taken into a request stay queued until the
			/// next EnqueueKick.
			/// </summary>
			private void Connect() {
				try {
					this.tcpClient = new TcpClient();
					this.tcpClient.SendTimeout = this.sendTimeout;
					this.tcpClient.ReceiveTimeout = this.receiveTimeout;
					this.tcpClient.BeginConnect(this.remoteEndPoint.Address, this.remoteEndPoint.Port, this.OnConnect, null);
				} catch(Exception x) {
					this.logger.Log(x);
					lock(this.syncRoot) {
						this.state = EndpointSenderState.Idle;
					}
				}
			}

			private void OnConnect(IAsyncResult ar) {
				try {
					this.tcpClient.EndConnect(ar);
					this.stream = this.tcpClient.GetStream();
					// Ids are taken from the queue only after the connection is up.
					byte[] requestBytes = this.CreateRequest();
					this.stream.BeginWrite(requestBytes, 0, requestBytes.Length, this.OnWrite, null);
				} catch(Exception x) {
					logger.Log(x);
					lock(this.syncRoot) {
						this.state = EndpointSenderState.Idle;
					}
				}
			}

			private void OnWrite(IAsyncResult ar) {
				try {
					this.stream.EndWrite(ar);
					this.stream.BeginRead(this.responseBuffer, 0, 2, this.OnRead, null);
				} catch(Exception) {
					lock(this.syncRoot) {
						this.state = EndpointSenderState.Idle;
					}
				}
			}

			/// <summary>
			/// Any status other than 200 is logged as a warning; the batch is not resent.
			/// </summary>
			private void OnRead(IAsyncResult ar) {
				try {
					try {
						this.stream.EndRead(ar);
						short statusCode = BitConverter.ToInt16(this.responseBuffer, 0);
						if(statusCode != 200) {
							this.logger.Log("{0}:{1} Received response code: {2}", LoggerLevel.Warning, this.remoteEndPoint.Address, this.remoteEndPoint.Port, statusCode);
						}
						this.stream.Close();
						this.tcpClient.Close();
					} catch(Exception x) {
						logger.Log(x);
					}
				} finally {
					lock(this.syncRoot) {
						this.state = EndpointSenderState.Idle;
					}
				}

				// After returning to Idle, starts another round if ids were queued meanwhile or
				// were left over beyond the 128 taken.
				this.TrySending();
			}

			/// <summary>
			/// Builds leading bytes (4), nonce (8), count (4), ids (4 each), hash length (4) and
			/// SHA-256 hash (32). Example: 3 ids give 4+8+4+12+4+32 = 64 bytes.
			/// </summary>
			private byte[] CreateRequest() {
				ArrayList ids = new ArrayList();
				lock(this.syncRootQueue) {
					// At most 128 ids go into one request; the rest stay queued for the next
					// round.
					while(this.sendQueue.Count > 0 && ids.Count < 128) {
						ids.Add(this.sendQueue.Dequeue());
					}
				}
				
				byte[] nonceBytes = new byte[8];
				byte[] sessionKeyBytes = Encoding.UTF8.GetBytes(this.sharedKey);

				byte[] allBytes = new byte[HeaderMagickNumbers.Length + nonceBytes.Length + Int32Size + ids.Count * Int32Size + Int32Size + 32];
				
				byte[] int32Bytes = null;
				byte[] hashBytes = null;

				SHA256Managed sha = new SHA256Managed();

				int offset = 0;
				this.randomNumberGenerator.GetBytes(nonceBytes);
				Array.Copy(HeaderMagickNumbers, allBytes, HeaderMagickNumbers.Length);
				offset = offset + HeaderMagickNumbers.Length;

				Array.Copy(nonceBytes, 0, allBytes, offset, nonceBytes.Length);
				offset = offset + nonceBytes.Length;
				sha.TransformBlock(nonceBytes, 0, nonceBytes.Length, nonceBytes, 0);

				int payloadCount = ids.Count;
				int32Bytes = BitConverter.GetBytes(payloadCount);
				Array.Copy(int32Bytes, 0, allBytes, offset, int32Bytes.Length);
				offset = offset + int32Bytes.Length;
				sha.TransformBlock(int32Bytes, 0, int32Bytes.Length, int32Bytes, 0);
				foreach(int userId in ids) {
					int32Bytes = BitConverter.GetBytes(userId);
					Array.Copy(int32Bytes, 0, allBytes, offset, int32Bytes.Length);
					offset = offset + int32Bytes.Length;
					sha.TransformBlock(int32Bytes, 0, int32Bytes.Length, int32Bytes, 0);
				}

				// The shared key is hashed last and never sent, so the receiver can match the hash
				// only with the same key.
				sha.TransformFinalBlock(sessionKeyBytes, 0, sessionKeyBytes.Length);
				hashBytes = sha.Hash;
				int32Bytes = BitConverter.GetBytes(hashBytes.Length);
				Array.Copy(int32Bytes, 0, allBytes, offset, int32Bytes.Length);
				offset = offset + int32Bytes.Length;

				Array.Copy(hashBytes, 0, allBytes, offset, hashBytes.Length);
				offset = offset + hashBytes.Length;

				return allBytes;
			}
		}
	}
}
