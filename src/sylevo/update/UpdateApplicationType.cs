namespace sylevo.update
{
    /// <summary>
    /// Die verschiedenen möglichen Typen einer Anwendung.
    /// </summary>
	public enum UpdateApplicationType
	{
        /// <summary>
        /// Unspezifizierter Update-Typ. Kann im Verlauf eines Update-Prozesses verwendet werden.
        /// </summary>
		Unspecified			= 0x00,

        /// <summary>
        /// Windows-Anwendung.
        /// </summary>
		Application			= 0x01,
        
        /// <summary>
        /// Windows-Dienst.
        /// </summary>
        Service				= 0x02,

        /// <summary>
        /// Webanwendung.
        /// </summary>
		WebApplication		= 0x03,

        /// <summary>
        /// Update-Paket ohne Installationsmöglichkeit.
        /// </summary>
		Package				= 0x04,

        /// <summary>
        /// Setup für die Installation.
        /// </summary>
		Setup				= 0x05
	}

}
