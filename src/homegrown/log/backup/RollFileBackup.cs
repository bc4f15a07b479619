/*
 * Copies the file named by the first argument to a sibling whose name carries a rolling number,
 * cycling 0 through Max−1. For example, backing up log.txt while Next is 2 writes log2.txt and
 * overwrites any older copy. Delete removes the named file if present.
 */
using System.IO;
using homegrown.util;

namespace homegrown.log.backup
{
	/// <summary>
	/// This Backup way, memory the changed files with and index.
	/// </summary>
	public class RollFileBackup : IBackup
	{
		private int _max = 100;
		private int _next = 0;

		public int Next
		{
			get { return _next; }
		}

		public int Max
		{
			get { return _max; }
			set { _max = value; }
		}

		public RollFileBackup() : base()
		{}

		public RollFileBackup(int max) : base()
		{
			_max = max;
		}

		public void Backup(params object[] objs)
		{
			// A Max of zero or less disables backups; the counter does not move.
			if (_max > 0)
			{
				string filename = (string)objs[0];
				string file = Path.GetFileName(filename);
				string file1 = Path.GetFileNameWithoutExtension(filename);
				// The extension keeps its dot: "log.txt" gives ".txt", and a file without an
				// extension gives an empty string.
				string ext = file.Substring(file1.Length);
				string dest = Path.Combine(Path.GetDirectoryName(filename),
					file1 + _next);
				if (!StringUtil.IsEmpty(ext))
					dest += ext;
    			if (File.Exists(filename))
	    			File.Copy(filename, dest, true);
				
				// With Max 3 the counter runs 0, 1, 2, 0. It advances even when the source file
				// does not exist.
				if (_next < _max - 1)
					_next++;
				else
					_next = 0;
			}
		}

		public void Delete(params object[] objs)
		{
			string filename = (string)objs[0];
			if (File.Exists(filename))
				File.Delete(filename);
		}
	}
}
