using System;
using System.IO;
using System.Security.Cryptography;

using homegrown.util;

namespace homegrown.io
{
	/// <summary>
	/// File utility methods
	/// </summary>
	public abstract class FileUtil
	{
		/// <summary>
		/// Left uninitialised this takes the enum's default value, which is used by the overloads
		/// without a format.
		/// </summary>
		public static FileSizeFormat DefaultFileSizeFormat;

		/// <summary>
		/// Creates MD5 hash for a file. Will read file or stream in buffered chunks
		/// </summary>
		/// <param name="fileName">full filename with path</param>
		/// <param name="bufferSize">Buffer size</param>
		/// <returns>MD5 Hash</returns>
		public static byte[] CreateMD5Hash(string fileName, int bufferSize)
		{
			using (BufferedStream bs = new BufferedStream(File.OpenRead(fileName), bufferSize))
			{
				return ByteUtil.CreateMD5Hash(bs);
			}
		}

		public static byte[] CreateMD5Hash(string fileName)
		{
			// A 1 MiB buffer (1048576 = 1024 * 1024).
			int bufferSize = 1048576;
			return CreateMD5Hash(fileName, bufferSize);
		}

		/// <summary>
		/// Creates SHA hash for a file. Will read file or stream in buffered chunks
		/// </summary>
		/// <param name="fileName">full filename with path</param>
		/// <param name="bufferSize">Buffer size</param>
		/// <returns>SHA Hash</returns>
		public static byte[] CreateSHAHash(string fileName, int bufferSize)
		{
			using (BufferedStream bs = new BufferedStream(File.OpenRead(fileName), bufferSize))
			using (SHA1 sha = SHA1.Create())
			{
				return sha.ComputeHash(bs);
			}
		}

		/// <summary>
		/// Returns absolute path.
		/// </summary>
		public static string GetFullFileName(string path)
		{
			string fileName = Path.GetFileName(path);
			string dirName = Path.GetDirectoryName(path);
			// A bare file name has no directory part, so the current directory is used in its
			// place.
			if (StringUtil.IsEmpty(dirName))
			{
				dirName = Environment.CurrentDirectory;
			}
			if (!Path.IsPathRooted(dirName))
			{
				// Joins a relative directory under the current directory, adding a separator only
				// when the directory does not already start with one.
				dirName = Environment.CurrentDirectory +
					((dirName[0] == Path.DirectorySeparatorChar) ? "" : new string(Path.DirectorySeparatorChar, 1)) +
					dirName;
			}
			return Path.GetFullPath(dirName) + Path.DirectorySeparatorChar + fileName;
		}

		/// <summary>
		/// Indicates whether specified path is a folder or not 
		/// </summary>
		public static bool IsFolder(string path)
		{
			return (Directory.Exists(path));
		}
		public static bool IsFile(string path)
		{
			return (File.Exists(path));
		}

		/// <summary>
		/// Returns a relative path if path2 is under path1 [or not]
		/// E.g path1=C:\Temp , path2=C:\Temp\Sub1\Sub2 will give you Sub1\Sub2
		/// E.g path1=C:\Temp\Sub1\Sub2 , path2=C:\Temp will give you Sub1\Sub2
		/// E.g path1=abcde , path2=abcfg will give you abcde
		/// </summary>
		public static string GetRelativePath(string path1, string path2)
		{
			// The comparison ignores case, but the substring is taken from the original text. The
			// + 1 skips the separator after the shorter path: C:\Temp and C:\Temp\Sub1 give Sub1.
			string lower1 = path1.ToLower();
			string lower2 = path2.ToLower();

			if (lower1.Equals(lower2))
			{
				return "";
			}
			if (lower1.StartsWith(lower2 + Path.DirectorySeparatorChar))
			{
				return path1.Substring(lower2.Length + 1);
			}
			if (lower2.StartsWith(lower1 + Path.DirectorySeparatorChar))
			{
				return path2.Substring(lower1.Length + 1);
			}
			return path1;
		}

		public static string FormatFileSize(ulong fileSize, FileSizeFormat format)
		{
			double fileSizeD = Convert.ToDouble(fileSize);
			// Auto and the decimal units (KB, MB, GB, TB) divide by 1000. Every other format
			// divides by 1024.
			double baseNum = (format == FileSizeFormat.Auto || format == FileSizeFormat.GB || format == FileSizeFormat.KB ||
				format == FileSizeFormat.MB || format == FileSizeFormat.TB) ? 1000d : 1024d;

			// Auto picks the largest decimal unit the size strictly exceeds, and AutoI the binary
			// one. For example, 1500 under Auto gives "1.50 KB", while exactly 1000 stays "1000
			// Bytes".
			if (format == FileSizeFormat.Auto || format == FileSizeFormat.AutoI)
			{
				if (fileSizeD > Math.Pow(baseNum, 4))
				{
					return FormatFileSize(fileSize, (format == FileSizeFormat.Auto) ? FileSizeFormat.TB : FileSizeFormat.TiB);
				}
				if (fileSizeD > Math.Pow(baseNum, 3))
				{
					return FormatFileSize(fileSize, (format == FileSizeFormat.Auto) ? FileSizeFormat.GB : FileSizeFormat.GiB);
				}
				if (fileSizeD > Math.Pow(baseNum, 2))
				{
					return FormatFileSize(fileSize, (format == FileSizeFormat.Auto) ? FileSizeFormat.MB : FileSizeFormat.MiB);
				}
				if (fileSizeD > baseNum)
				{
					return FormatFileSize(fileSize, (format == FileSizeFormat.Auto) ? FileSizeFormat.KB : FileSizeFormat.KiB);
				}
				return FormatFileSize(fileSize, FileSizeFormat.Bytes);
			}
			switch (format)
			{
				case FileSizeFormat.TB:
					return String.Format("{0} TB", (fileSizeD / Math.Pow(baseNum, 4)).ToString("0.00"));
				case FileSizeFormat.TiB:
					return String.Format("{0} TiB", (fileSizeD / Math.Pow(baseNum, 4)).ToString("0.00"));
				case FileSizeFormat.GB:
					return String.Format("{0} GB", (fileSizeD / Math.Pow(baseNum, 3)).ToString("0.00"));
				case FileSizeFormat.GiB:
					return String.Format("{0} GiB", (fileSizeD / Math.Pow(baseNum, 3)).ToString("0.00"));
				case FileSizeFormat.MB:
					return String.Format("{0} MB", (fileSizeD / Math.Pow(baseNum, 2)).ToString("0.00"));
				case FileSizeFormat.MiB:
					return String.Format("{0} MiB", (fileSizeD / Math.Pow(baseNum, 2)).ToString("0.00"));
				case FileSizeFormat.KB:
					return String.Format("{0} KB", (fileSizeD / baseNum).ToString("0.00"));
				case FileSizeFormat.KiB:
					return String.Format("{0} KiB", (fileSizeD / baseNum).ToString("0.00"));
			}
			return String.Format("{0} Bytes", fileSize);
		}
		public static string FormatFileSize(long fileSize, FileSizeFormat format)
		{
			// Convert.ToUInt64 throws OverflowException for negative sizes.
			return FormatFileSize(Convert.ToUInt64(fileSize), format);
		}
		public static string FormatFileSize(uint fileSize, FileSizeFormat format)
		{
			return FormatFileSize(Convert.ToUInt64(fileSize), format);
		}
		public static string FormatFileSize(int fileSize, FileSizeFormat format)
		{
			return FormatFileSize(Convert.ToUInt64(fileSize), format);
		}
		/// <summary>
		/// Displays file size in the default format
		/// </summary>
		public static string FormatFileSize(ulong fileSize)
		{
			return FormatFileSize(fileSize, DefaultFileSizeFormat);
		}
		public static string FormatFileSize(long fileSize)
		{
			return FormatFileSize(fileSize, DefaultFileSizeFormat);
		}
		public static string FormatFileSize(uint fileSize)
		{
			return FormatFileSize(fileSize, DefaultFileSizeFormat);
		}
		public static string FormatFileSize(int fileSize)
		{
			return FormatFileSize(fileSize, DefaultFileSizeFormat);
		}

		public static void DeleteDirectory(string path)
		{
			if (!Directory.Exists(path))
			{
				return;
			}

			string[] files = Directory.GetFiles(path);
			string[] dirs = Directory.GetDirectories(path);

			foreach (string file in files)
			{
				// Clears attributes such as read-only first, since File.Delete fails on read-only
				// files.
				File.SetAttributes(file, FileAttributes.Normal);
				File.Delete(file);
			}

			foreach (string dir in dirs)
			{
				DeleteDirectory(dir);
			}

			// Non-recursive: by this point the files and subfolders have already been deleted
			// above.
			Directory.Delete(path, false);
		}

		public static void EmptyDirectory(string path)
		{
			DeleteDirectory(path);
			// looks like Directory.Delete does not happen synchronously. if the directory is not completely
			// deleted before we issue CreateDirectory command CreateDirectory command will not actually
			// create anything since the directory exists - although in "deleting' state
			while (Directory.Exists(path))
			{
				System.Threading.Thread.Sleep(1);
			}
			Directory.CreateDirectory(path);
		}
	}
}
