using System;

using homegrown.text;
using homegrown.util;

namespace sylevo.update
{
    /// <summary>
    /// Diese Klasse repräsentiert die standardisierte Versionsnummer für Aktualisierungsdateien.
    /// </summary>
    /// <remarks>
    /// Die standardisierte Versionsnummer besteht aus den vier Bestandteilen Haupt.Minor.Build.Revision.
    /// </remarks>
	public class UpdateVersion : homegrown.data.Object, IComparable
	{

        /// <summary>
        /// -1 marks a part as unset, here and in the other three parts.
        /// </summary>
        private Int32 major = -1;
        /// <summary>
        /// Die Hauptversion der Anwendung; wird im ersten Bestandteil der Versionsnummer gespeichert.
        /// </summary>
        public Int32 Major
        {
            get { return major; }
            set { major = value; }
        }

        private Int32 minor = -1;

        /// <summary>
        /// Ein Untertype der Anwendung; wird im zweiten Bestandteilt der Versionsnummer gespeichert.
        /// </summary>
        public Int32 Minor
        {
            get { return minor; }
            set { minor = value; }
        }

        private Int32 build = -1;

        /// <summary>
        /// Die Buildnummer; wird im dritten Bestandteil der Versionsnummer gespeichert. Hier kann die Situation die zum Build geführt hat spezifiziert werden.
        /// </summary>
        public Int32 Build
        {
            get { return build; }
            set { build = value; }
        }

        private Int32 revision = -1;


        
        /// <summary>
        /// Die Revisionsnummer; wird im vierten (letzen) Bestandteil der Versionsnummer gespeichert.
        /// </summary>
        public Int32 Revision
        {
            get { return revision; }
            set { revision = value; }
        }

        public void Reset()
        {
            this.major = -1;
            this.minor = -1;
            this.build = -1;
            this.revision = -1;
        }

        public bool IsValid
        {
            get { return (major > -1 && minor > -1 && build > -1 && revision > -1 ); }
        }
        /// <summary>
        /// Turns a dotted version into a filter over the set parts only. For example "2.1.x.5"
        /// gives "Major = 2 AND Minor = 1 AND Revision = 5", because "x" parses to -1. A string
        /// with fewer than four parts resets every part, so the result is an empty string.
        /// </summary>
        public static string BuildVersionQueryString(string versionString)
        {
            UpdateVersion query = new UpdateVersion(versionString);
            StringList result = new StringList();
            if(query.Major > -1)
                result.Add(String.Format("Major = {0}", query.Major));
            if(query.Minor > -1)
                result.Add(String.Format("Minor = {0}", query.Minor));
            if(query.Build > -1)
                result.Add(String.Format("Build = {0}", query.Build));
            if(query.Revision > -1)
                result.Add(String.Format("Revision = {0}", query.Revision));
            return result.ToString(" AND ");
        
        }
        /// <summary>
        /// Die Versionsnummer der Anwendung. Die vier durch einen Punkt getrennten
        /// Teilstrings werden also Haupt.Minor.Build.Revision interpretiert.
        /// </summary>
        public string VersionString
        {
            // Unset parts print as -1, so a fresh instance gives "-1.-1.-1.-1".
            get { return String.Format("{0}.{1}.{2}.{3}", major, minor, build, revision); }
            set
            {
                if(!StringUtil.IsEmpty(value))
                {
                    StringList result = new StringList(value, ".");
                    // Parts after the fourth are ignored, and a part that is not a number becomes
                    // -1 without touching the others.
                    if(result.Count >= 4)
                    {
                        major = StringUtil.ToInt32(result[0], -1);
                        minor = StringUtil.ToInt32(result[1], -1);
                        build = StringUtil.ToInt32(result[2], -1);
                        revision = StringUtil.ToInt32(result[3], -1);
                    }
                    else
                        Reset();
                }
                else
                    Reset();
                
            }
        }

        
        #region Constructor
        /// <summary>
        /// Initialisiert eine neue Instanz von UpdateVersion.
        /// </summary>
        public UpdateVersion()
        { }
        /// <summary>
        /// Initialisiert eine neue Instanz von UpdateVersion mit der angebenen Versionsnummer.
        /// </summary>
        /// <param name="versionString">Die initial zuzuweisende Versionsnummer im Format Haupt.Minor.Build.Revision</param>
        public UpdateVersion(string versionString)
        {
            VersionString = versionString;
        }

        /// <summary>
        /// Initialisiert eine neue Instanz von UpdateVersion mit den Parametern
        /// Maj.Min.Bui.Rev.
        /// </summary>
        /// <param name="major">Die Hauptversion der Anwendung.</param>
        /// <param name="minor">Ein Untertype der Anwendung.</param>
        /// <param name="build">Die Buildnummer.</param>
        /// <param name="revision">Die Revisionsnummer.</param>
        public UpdateVersion(System.Int32 major, System.Int32 minor, System.Int32 build, System.Int32 revision)
        {
            this.major = major;
            this.minor = minor;
            this.build = build;
            this.revision = revision;
        }
        /// <summary>
        /// Initialisiert eine neue Instanz von UpdateVersion.
        /// </summary>
        /// <param name="version">Die zu kopierende Version.</param>
        public UpdateVersion(System.Version version)
        {
            // System.Version reports an undefined Build or Revision as -1, which matches the unset
            // convention used here.
            this.major = version.Major;
            this.minor = version.Minor;
            this.build = version.Build;
            this.revision = version.Revision;
        }
        #endregion
        /// <summary>
        /// Compares Major, then Minor, then Build, then Revision. The first difference decides, and
        /// an unset -1 part sorts below 0. Null or an object of another type always sorts below
        /// this instance.
        /// </summary>
        public int CompareTo(object obj)
        {
            if(obj == null)
                return 1;
            else if(obj is UpdateVersion)
            {
                UpdateVersion version = (UpdateVersion)obj;
                int result;
                result = this.Major.CompareTo(version.Major);
                if(result == 0)
                    result = this.Minor.CompareTo(version.Minor);
                if(result == 0)
                    result = this.Build.CompareTo(version.Build);
                if(result == 0)
                    result = this.Revision.CompareTo(version.Revision);

                return result;
            }
            else
                return 1;
        }

        public override string ToString()
        {
            return VersionString;
        }

	}
}
