namespace homegrown.win32 {
	/// <summary>
	/// The connect states of a terminal server session, in the order of WTS_CONNECTSTATE_CLASS.
	/// </summary>
	public enum TsSessionState {
		Active,
		Connected,
		ConnectQuery,
		Shadow,
		Disconnected,
		Idle,
		Listen,
		Reset,
		Down,
		Init
	}

	/// <summary>
	/// Window messages.
	/// </summary>
	public enum Message : uint {
		Close = User32.WM_CLOSE
	}
}
