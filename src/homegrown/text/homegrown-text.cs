namespace homegrown.text {
	/// <summary>
	/// Ordered by detail: a logger writes a message only if its level is not above the logger's
	/// Level.
	/// </summary>
	public enum LoggerLevel {
		Error,
		Warning,
		Message,
		Debug,
		Verbose
	}

	/// <summary>
	/// Levels of AdvLoggerDelegate, ordered by weight: messages at or above its threshold pass.
	/// </summary>
	public enum LogLevel {
		Debug,
		Info,
		Warning,
		Fatal
	}

	public enum AlignStringFormat {
		Left,
		Center,
		Right
	}
}
