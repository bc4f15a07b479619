namespace homegrown.io {
	public enum PortType { 
		None, 
		COM, 
		LPT 
	}

	public enum FileSizeFormat {
		/// <summary>
		/// Auto divides by 1000, AutoI by 1024.
		/// </summary>
		Auto,		// formateado pero en base 1000
		AutoI,		// formateado pero en base 1024
		KB,			// kilobytes
		KiB,		// kibibytes
		MB,			// megabytes
		MiB,		// mebibytes
		GB,			// gigabyte
		GiB,		// gibibytes
		TB,			// terabytes
		TiB,		// tebibyte
		Bytes		// el tamaño la presentamos en bytes, no lo formateamos
	}
}
