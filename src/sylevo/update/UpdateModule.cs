using System;

namespace sylevo.update
{
    /// <summary>
    /// Ein Modul stellt eine Ausführbare Datei innerhalb einer
    /// Anwendung dar.
    /// </summary>
	public class UpdateModule : homegrown.data.Object
	{

        #region Constructor

        /// <summary>
        /// Initialisiert eine neue Instanz von UpdateModule.
        /// </summary>
		public UpdateModule()
		{}

        #endregion	

		
	}
}
