namespace sylevo.update
{
    /// <summary>
    /// Die verschiedenen Typen der Updateanwendung.
    /// </summary>
	public enum UpdateModuleType
	{
        /// <summary>
        /// Computeranwendung - Wird auf einem Computer ausgeführt, der ein interaktives Windowsbenutzerkonto angemeldet hat.
        /// </summary>
		Executable		= 0x00,
        
        /// <summary>
        /// Bibliothek - Eine Code-Bibliothek, die von einer oder mehreren ausführbaren Modulen verwendet wird.
        /// </summary>
		Library			= 0x01,

        /// <summary>
        /// Webservice (Web Service)
        /// </summary>
        WebService      = 0x02,

        /// <summary>
        /// Internetseite (Internet Page)
        /// </summary>
        WebPage         = 0x03,

        /// <summary>
        /// Globale Internetanwendungsdatei.
        /// </summary>
        WebGlobal       = 0x04,

		/// <summary>
		/// Eine externe Bibliothek ist keine Komponente, die mit der Webanwendung selbst bereitgestellt wird.
		/// </summary>
        /// <remarks>
        /// Beispiele für externe Bibliotheken können die Kryptographie- oder BDE-Komponenten sein.
        /// </remarks>
		ExternalLibrary = 0x05,

		/// <summary>
		/// Executable has the value 0, so a default or uninitialized UpdateModuleType is
		/// Executable. The later members continue the numbering from 6 to 8, and their values must
		/// stay unique.
		/// </summary>
		Xsl				= 0x06,

		Css				= 0x07,

		Image			= 0x08
	}

}
