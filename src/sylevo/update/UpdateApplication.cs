/*
 * Holds one updatable application as a data object; GetUpdateApplications selects these by this
 * type's name. The version is kept as an UpdateVersion, and VersionString mirrors it as dotted
 * text. Load fills the object from a file on disk. It takes the write time from any existing file,
 * but the version, key and name only from executable or library version resources.
 */
using System;
using System.Diagnostics;
using System.IO;

using homegrown.data;
using homegrown.util;

namespace sylevo.update
{
	public class UpdateApplication : homegrown.data.Object
	{

        private UpdateApplicationType type = UpdateApplicationType.Application;

        private string applicationKey;
        
        /// <summary>
        /// Der Schlüssel der Anwendung.
        /// </summary>
        public string ApplicationKey
        {
            get { return applicationKey; }
            set { applicationKey = value; }
        }

        private string name;

        /// <summary>
        /// Der Name/Titel des Updates.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private string versionAssembly;

        /// <summary>
        /// Die Versionsnummer des Abhängigkeit.
        /// </summary>
        public string VersionAssembly
        {
            get { return versionAssembly; }
            set { versionAssembly = value; }
        }
        

        private string processName;

        /// <summary>
        /// Der Name des aktualisierenden Prozesses.
        /// </summary>
        public string ProcessName
        {
            get { return processName; }
            set { processName = value; }
        }

        private DateTime lastModified;

        /// <summary>
        /// Das Datum der letzten Änderung.
        /// </summary>
        public DateTime LastModified
        {
            // Only Load in this class assigns it, so it stays DateTime.MinValue until a file has
            // been loaded.
            get { return lastModified; }
        }

        /// <summary>
        /// Der Typ der Aktualisierung.
        /// </summary>
        public UpdateApplicationType Type
        {
            get { return type; }
            set { type = value; }
        }

        private UpdateVersion version = new UpdateVersion();

        /// <summary>
        /// Die Version der Datei im Format Haupt.Minor.Build.Revision.
        /// </summary>
        public UpdateVersion Version
        {
            get { return version; }
            set { version = value; }
        }

        public string VersionString
        {
            get { return (version == null ? "0.0.0.0" : version.VersionString); }
            set
            {
                if(version == null)
                    version = new UpdateVersion(value);
                else
                    version.VersionString = value;
            }
        }


        public virtual void Load(string fileName)
        {
            FileInfo file = new FileInfo(fileName);
            // A missing file leaves every field unchanged and raises no error.
            if(file.Exists)
            {
                lastModified = file.LastWriteTime;
                file = null;
                // Lowercasing lets .EXE or .Dll match below; any other extension, .xml included,
                // changes only LastModified.
                string extension = Path.GetExtension(fileName).ToLower();

                switch(extension)
                {
                    case ".exe":
                    case ".dll":
                        FileVersionInfo version = FileVersionInfo.GetVersionInfo(fileName);

                        // The local variable hides the field, so this. is needed here; the file's
                        // private part becomes Revision.
                        this.version = new UpdateVersion(version.FileMajorPart, version.FileMinorPart, version.FileBuildPart, version.FilePrivatePart);
                        this.applicationKey = version.Comments;
                        this.name = version.ProductName;
                        break;

                    case ".xml":
                        break;
                }
            }
        }
	}

}
