using System;
using System.Runtime.InteropServices;
using System.Collections;

namespace homegrown.win32
{
	public struct TsSession
	{
		public int SessionID;
		public string StationName;
		public TsSessionState ConnectionState;
		public string UserName;
		public string DomainName;
		public string ClientName;
		public string IpAddress; 
		public static readonly TsSession Zero = new TsSession();
	}

	/// <summary>
	/// Exposes methods for enumerating all the logged on TS Sessions on a terminal server and for obtaining
	/// their station and client address info. 
	/// </summary>
	public class TsManager
	{

		//------------------------------------------
		//WTS API Enumerations
		//------------------------------------------

		private const int WTS_CURRENT_SESSION = -1;

		/// <summary>
		/// Member order gives the native numeric values and must not be rearranged.
		/// </summary>
		private enum WTS_CONNECTSTATE_CLASS
		{
			WTSActive,
			WTSConnected,
			WTSConnectQuery,
			WTSShadow,
			WTSDisconnected,
			WTSIdle,
			WTSListen,
			WTSReset,
			WTSDown,
			WTSInit
		}

		/// <summary>
		/// Member order gives the native info-class numbers. For example, WTSClientAddress must
		/// stay at 14.
		/// </summary>
		private enum WTS_INFO_CLASS
		{
			WTSInitialProgram,
			WTSApplicationName,
			WTSWorkingDirectory,
			WTSOEMId,
			WTSSessionId,
			WTSUserName,
			WTSWinStationName,
			WTSDomainName,
			WTSConnectState,
			WTSClientBuildNumber,
			WTSClientName,
			WTSClientDirectory,
			WTSClientProductId,
			WTSClientHardwareId,
			WTSClientAddress,
			WTSClientDisplay,
			WTSClientProtocolType
		}

		//------------------------------------------
		//WTS API Structures:
		//-------------------

		/// <summary>
		/// Represents an item returned by an enumeration of sessions. This structure can be added to an arraylist for example.
		/// It's members should not be tampered with.
		/// </summary>
		private struct WTS_SESSION_INFO
		{

			public int SessionID;

			[MarshalAs(UnmanagedType.LPStr)]
			public string pWinStationName;

			public WTS_CONNECTSTATE_CLASS State;
		}

		//WTS_CLIENT_ADDRESS
		private struct _WTS_CLIENT_ADDRESS
		{
			public int AddressFamily;
			/// <summary>
			/// The marshalled layout is an int and then 20 bytes. Both must stay in this order and
			/// size to match the native struct.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
			public byte[] Address;
		}

		//------------------------------------------
		//WTS API methods:
		//------------------------------------------

		[DllImport("wtsapi32.dll")]
		private static extern IntPtr WTSOpenServer
			([MarshalAs(UnmanagedType.LPStr)]String pServerName);

		[DllImport("wtsapi32.dll")]
		private static extern void WTSCloseServer(IntPtr hServer);

		[DllImport("wtsapi32.dll")]
		private static extern int WTSEnumerateSessions(
			IntPtr hServer,
			[MarshalAs(UnmanagedType.U4)] int Reserved,
			[MarshalAs(UnmanagedType.U4)] int Version,
			ref IntPtr ppSessionInfo,
			[MarshalAs(UnmanagedType.U4)] ref int pCount);

		[DllImport("Wtsapi32.dll")]
		private static extern bool WTSQuerySessionInformation
			(IntPtr hServer, int sessionId, WTS_INFO_CLASS wtsInfoClass,
			out IntPtr ppBuffer, out uint pBytesReturned);

		[DllImport("wtsapi32.dll")]
		private static extern void WTSFreeMemory(IntPtr pMemory);

		/// <summary>
		/// Connects to the terminal sever with the specified server name.
		/// </summary>
		/// <param name="Name">The name of the terminal server to conect to.
		/// Use null for the local machine.</param>
		/// <returns>A handle to the requested terminal server.</returns>
		public static IntPtr OpenServer(String Name)
		{
			return WTSOpenServer(Name);
		}

		/// <summary>
		/// Disconnects the terminal server session.
		/// </summary>
		/// <param name="ServerHandle">The handle of a terminal server session previously opened with WTSOpenServer</param>
		public static void CloseServer(IntPtr ServerHandle)
		{
			WTSCloseServer(ServerHandle);
		}

		/// <summary>
		/// Returns an array list of TsSession items representing each session on a specified terminal server.
		/// </summary>
		/// <param name="ServerName">The terminal server to enumerate sessions on.</param>
		/// <returns>An arraylist with TsSession items.</returns>
		public static ArrayList ListSessions(string ServerName)
		{
			// IntPtr.Zero is the current-server handle. The value is overwritten on the next line.
			IntPtr server = IntPtr.Zero; // WTS_CURRENT_SERVER_HANDLE;
			ArrayList retVal = new ArrayList();

			server = OpenServer(ServerName);

			try
			{
				IntPtr ppSessionInfo = IntPtr.Zero;

				Int32 count = 0;
				// Version must be 1. A return of zero means failure, and then the buffer is
				// neither read nor freed.
				Int32 retval = WTSEnumerateSessions(server, 0, 1, ref ppSessionInfo, ref count);
				Int32 dataSize = Marshal.SizeOf(typeof(WTS_SESSION_INFO));
				// The sessions form a contiguous array, so each step advances the raw address by
				// the marshalled struct size.
				long current = ppSessionInfo.ToInt64();

				//If connect suceeded read the client Data
				if (retval != 0)
				{
					try
					{
						for (int i = 0; i < count; i++)
						{
							WTS_SESSION_INFO si = (WTS_SESSION_INFO)Marshal.PtrToStructure((System.IntPtr)current, typeof(WTS_SESSION_INFO));
							current += dataSize;
							
							TsSession o;
							if (TryGetSessionFromInfo(server, si.SessionID, si.pWinStationName, si.State, out o))
							{
								retVal.Add(o);
							}
						}
					}
					finally
					{
						// Runs even if reading a session throws, so the WTS buffer is always
						// released.
						WTSFreeMemory(ppSessionInfo);
					}
				}

			}
			finally
			{
				// The server handle is closed even when enumeration throws.
				CloseServer(server);
			}

			return retVal;
		}

		/// <summary>
		/// Returns session info for the session running in the current thread context.
		/// </summary>
		/// <param name="serverName">The terminal server, null for current pc and the session running in the current thread context.</param>
		/// <returns>A TsSession item.</returns>
		public static TsSession GetCurrentSession(string serverName)
		{
			TsSession retVal;
			IntPtr server = IntPtr.Zero; // WTS_CURRENT_SERVER_HANDLE;

			server = OpenServer(serverName);

			try
			{
				// WTS_CURRENT_SESSION with an empty station name. If the query fails, the result
				// is TsSession.Zero and no error is raised.
				TryGetSessionFromInfo(server, WTS_CURRENT_SESSION, "", WTS_CONNECTSTATE_CLASS.WTSActive, out retVal);
				return retVal;
			}
			finally
			{
				CloseServer(server);
			}
		}
		
		private static bool TryGetSessionFromInfo(IntPtr server, int sessionId, string winStationName, WTS_CONNECTSTATE_CLASS state, out TsSession session)
		{
			// On failure the out value is TsSession.Zero, whose strings are all null.
			session = TsSession.Zero;

			uint bytes = 0;
			IntPtr buffer = IntPtr.Zero;

			// The query can fail, e.g. for a listener session that has no client, and such
			// sessions are then left out of ListSessions.
			if (WTSQuerySessionInformation(server, sessionId, WTS_INFO_CLASS.WTSClientAddress, out buffer, out bytes) == true)
			{
				// UserName, DomainName and ClientName are never filled here and stay null.
				session = new TsSession();
				_WTS_CLIENT_ADDRESS Addr = new _WTS_CLIENT_ADDRESS();
				Addr = (_WTS_CLIENT_ADDRESS)Marshal.PtrToStructure(buffer, Addr.GetType());
				// The buffer is freed right after it is copied into the managed struct, so Addr
				// stays usable afterwards.
				WTSFreeMemory(buffer);

				// Only IPv4 is formatted: the first four address bytes of the client address are
				// read from index 2 onward, so other address families give meaningless text.
				session.IpAddress =
					Addr.Address[2] + "." +
					Addr.Address[3] + "." +
					Addr.Address[4] + "." +
					Addr.Address[5];
				session.StationName = winStationName;
				session.SessionID = sessionId;
				// The value is cast numerically, so TsSessionState must use the same ordering as
				// WTS_CONNECTSTATE_CLASS.
				session.ConnectionState = (TsSessionState)state;

				return true;
			}
			else
			{
				return false;
			}
		}
	}
}
