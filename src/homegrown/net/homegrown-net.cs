/*
 * Declares networking types: adapter connection states and adapter kinds, ping and
 * network-exception outcomes, download progress and completion callbacks, attach and detach event
 * signatures, and a kicker. The kicker starts and stops, sends a kick request for a user id, and
 * raises ShouldBeKicked.
 */
namespace homegrown.net {
	public enum NetworkAdapterState
    {
        /// <summary>
        /// Unknown is set to -1 so the members after it count up from 0, with Disconnected at 0.
        /// </summary>
        Unknown = -1,
        Disconnected,
        Connecting,
        Connected,
        Disconnecting,
        HardwareNotPresent,
        HardwareDisabled,
        HardwareMalfunction,
        MediaDisconnected,
        Authenticating,
        AuthenticationSucceeded,
        AuthenticationFailed,
        InvalidAddress,
        CredentialsRequired
    }

	/// <summary>
	/// Progress reports the bytes read so far against the total, while completion hands over the
	/// whole downloaded byte array.
	/// </summary>
	public delegate void DownloadProgressHandler( int bytesRead, int totalBytes );
	public delegate void DownloadCompleteHandler( byte[] dataDownloaded );

	public enum PingState {
		Unknown,
		OK,
		HostNotFound,
		HostNotResolved,
		HostNotResponding,
		PacketCreationFailed,
		PacketSendFailed,
		Timeout
	}

	/// <summary>
	/// The adapter types WMI reports as AdapterTypeID.
	/// </summary>
	public enum NetworkAdapterType {
		/// <summary>
		/// As with the adapter states, Unknown is -1, so Ethernet8023 is 0 and the rest follow in
		/// order.
		/// </summary>
		Unknown = -1,
		Ethernet8023,
		TokenRing8025,
		Fddi,
		Wan,
		LocalTalk,
		EthernetDix,
		Arcnet,
		Arcnet8782,
		Atm,
		Wireless,
		InfraredWireless,
		Bpc,
		CoWan,
		Ieee1394
	}

	public enum NetExceptionState {
		Unknown,
		Timeout,
		RecieveFailure,
		SendFailure
	}

	public delegate void DetachEventHandler(object sender, DetachEventArgs args);
	public delegate void AttachEventHandler(object sender, AttachEventArgs args);

	public interface IRemoteSessionKicker {
		void Start();
		void Stop();

		void SendKickUser( int userId );

		event SessionShouldBeKickedEventHandler ShouldBeKicked;
	}
}
