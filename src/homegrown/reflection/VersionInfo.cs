/*
 * Holds the four parts of a version number and formats them as dotted text, with the revision
 * included only in the verbose form.
 */
using System;

namespace homegrown.reflection
{
	public class VersionInfo
	{
		public VersionInfo()
		{}

		public override string ToString()
		{
			return this.ToString(false);
		}

		public string ToString(bool verbose)
		{
            if (! verbose) {
                return String.Format("{0}.{1}.{2}", Major, Minor, Build);
            }

            return String.Format("{0}.{1}.{2}.{3}", Major, Minor, Build, Revision);
		}

		private int major;
		public int Major
		{
			get { return major; }
			set { major = value; }
		}

		private int minor;
		public int Minor
		{
			get { return minor; }
			set { minor = value; }
		}

		private int build;
		public int Build
		{
			get { return build; }
			set { build = value; }
		}

		private int revision;
		public int Revision
		{
			get { return revision; }
			set { revision = value; }
		}
	}
}
