using System;
using C = System.Convert;
using D = System.IO.Directory;
using ENV = System.Environment;
using F = System.IO.File;
using FI = System.IO.FileInfo;
using FS = System.IO.FileStream;
using M = System.Math;
using P = System.IO.Path;
using sc = System.StringComparison;
using SRE = System.Reflection.Emit;
using SyR = System.Runtime;
using SyS = System.Security;
using G = System.Collections.Generic;


using homegrown.util;


namespace homegrown.io {
	/// <summary>
	/// Enum que define o formato de exibição da informação de tamanho de arquivo
	/// </summary>
	public enum FileSizeFormat { Auto, AutoI, KB, KiB, MB, MiB, GB, GiB, TB, TiB, Bytes }
	

	/// <summary>
	/// Utilidades de arquivos.
	/// </summary>
	public abstract class FileUtil {

		#region Fields

		public static FileSizeFormat DefaultFileSizeFormat;
		
		#endregion


		#region Methods

		/// <summary>
		/// Cria o Hash MD5.
		/// </summary>
		/// <param name="fileName">O nome do arquivo.</param>
		/// <param name="bufferSize">Tamanho do Buffer being used.</param>
		/// <returns>Hash md5 no formato byte[].</returns>
		public static byte[] CreateMD5Hash(string fileName, int bufferSize) {
			// Opening the file for reading throws if it is missing or locked; the using block
			// closes the file whether or not hashing succeeds.
			using (System.IO.BufferedStream stream = new System.IO.BufferedStream(System.IO.File.OpenRead(fileName), bufferSize)) {
				return ByteUtil.CreateMD5Hash(stream);
			}
		}


		/// <summary>
		/// Cria o Hash MD5 Hash.
		/// </summary>
		/// <param name="fileName">O nome do arquivo.</param>
		/// <returns>O MD5 Hash no formato byte[].</returns>
		public static byte[] CreateMD5Hash(string fileName) {
			// Default read buffer of 1 MiB (1024 * 1024 = 1048576 bytes).
			return CreateMD5Hash(fileName, 1024 * 1024);
		}
		
		
		/// <summary>
		/// Cria o Hash MD5.
		/// </summary>
		/// <param name="fileName">The filename.</param>
		/// <param name="bufferSize">Tamanho do buffer used.</param>
		/// <returns>Hash md5 in byte[] format.</returns>
		public static byte[] CreateSHAHash(string fileName, int bufferSize) {
			using (System.IO.BufferedStream stream = new System.IO.BufferedStream(System.IO.File.OpenRead(fileName), bufferSize))
			using (SyS.Cryptography.SHA1 sha = SyS.Cryptography.SHA1.Create()) {
				return sha.ComputeHash(stream);
			}
		}


		/// <summary>
		/// Retorna o nome absoluto do arquivo
		/// </summary>
		public static string GetFullFileName(string path) {
			string file = P.GetFileName(path);
			string dir = P.GetDirectoryName(path);
			// A bare file name has no directory part, so the current directory stands in for it.
			if (StringUtil.IsEmpty(dir)) {
				dir = ENV.CurrentDirectory;
			}
			if (!P.IsPathRooted(dir)) {
				// Joins a relative directory to the current directory, adding a separator only
				// when the relative part does not already start with one; dir is never empty here,
				// so dir[0] exists.
				dir = ENV.CurrentDirectory + ((dir[0] == P.DirectorySeparatorChar) ? "" : new string(P.DirectorySeparatorChar, 1)) + dir;
			}
			// Only the directory is normalised by GetFullPath; the file name is appended as it
			// came in.
			return P.GetFullPath(dir) + P.DirectorySeparatorChar + file;
		}


		/// <summary>
		/// Checa se o caminho especificado é uma pasta
		/// </summary>
		/// <param name="path">The path.</param>
		public static bool IsFolder(string path) {
			return System.IO.Directory.Exists(path); 
		}


		/// <summary>
		/// Checa se o caminho especificado é uma arquivo
		/// </summary>
		/// <param name="path">The path.</param>
		public static bool IsFile(string path) {
			return System.IO.File.Exists(path);
		}


		/// <summary>
		/// Retorna a parte menor entre path1 e path2. Caso path2 for uma sub pasta de path1 retorna a parte da string que é diferente
		/// </summary>
		/// <param name="path1">The path1.</param>
		/// <param name="path2">The path2.</param>
		public static string GetRelativePath(string path1, string path2) {
			// Comparison ignores case under the current culture, so "C:\A" and "c:\a" count as
			// equal and give an empty result.
			if (path1.Equals(path2, sc.CurrentCultureIgnoreCase)) {
				return "";
			}
			// The shorter path must be a parent folder; e.g. path1 "C:\a\b", path2 "C:\a" gives
			// "b", while "C:\ab" against "C:\a" does not match.
			string rel = ChildPart(path1, path2);
			if (rel != null) {
				return rel; 
			}
			rel = ChildPart(path2, path1);
			if (rel != null) {
				return rel;
			}
			// Unrelated paths return path1 unchanged.
			return path1;
		}


		private static string ChildPart(string longer, string shorter) {
			if (!longer.StartsWith(shorter, sc.CurrentCultureIgnoreCase)) {
				return null;
			}
			if (shorter.Length > 0 && (shorter[shorter.Length - 1] == P.DirectorySeparatorChar || shorter[shorter.Length - 1] == P.AltDirectorySeparatorChar)) {
				return longer.Substring(shorter.Length);
			}
			if (longer.Length > shorter.Length && (longer[shorter.Length] == P.DirectorySeparatorChar || longer[shorter.Length] == P.AltDirectorySeparatorChar)) {
				return longer.Substring(shorter.Length + 1);
			}
			return null;
		}


		/// <summary>
		/// Formata o tamanho de um arquivo em Bytes, conforme cultureinfo da aplicação.
		/// </summary>
		/// <param name="fileSize">Tamanho do arquivo.</param>
		/// <param name="format">Enum que define o formato de exibição do tamanho do arquivo</param>
		public static string FormatFileSize(ulong fileSize, FileSizeFormat format) {
			double doubleSize = C.ToDouble(fileSize);
			// Only KB, MB, GB and TB use decimal steps of 1000; Auto, AutoI, Bytes and the binary
			// units use 1024. So Auto picks its decimal unit by 1024 thresholds but then divides
			// by 1000.
			double divisor = (format == FileSizeFormat.GB || format == FileSizeFormat.KB || format == FileSizeFormat.MB || format == FileSizeFormat.TB) ? 1000f : 1024f;
			if (format == FileSizeFormat.Auto || format == FileSizeFormat.AutoI) {
				// Thresholds are strict: exactly 1024 bytes stays in Bytes, 1025 becomes KB or
				// KiB.
				if (doubleSize > M.Pow(divisor, 4)) {
					return FormatFileSize(fileSize, format == FileSizeFormat.Auto ? FileSizeFormat.TB : FileSizeFormat.TiB);
				}
				if (doubleSize > M.Pow(divisor, 3)) {
					return FormatFileSize(fileSize, format == FileSizeFormat.Auto ? FileSizeFormat.GB : FileSizeFormat.GiB);
				}
				if (doubleSize > M.Pow(divisor, 2)) {
					return FormatFileSize(fileSize, format == FileSizeFormat.Auto ? FileSizeFormat.MB : FileSizeFormat.MiB);
				}
				if (doubleSize > divisor) {
					return FormatFileSize(fileSize, format == FileSizeFormat.Auto ? FileSizeFormat.KB : FileSizeFormat.KiB);
				}
				return FormatFileSize(fileSize, FileSizeFormat.Bytes);
			}
			switch (format)
			{
				// Two decimal places, using the current culture's decimal separator; e.g. 1536 as
				// KiB gives "1.50 KiB".
				case FileSizeFormat.TB: return string.Format("{0} TB", (doubleSize / M.Pow(divisor, 4)).ToString("0.00"));
				case FileSizeFormat.TiB: return string.Format("{0} TiB", (doubleSize / M.Pow(divisor, 4)).ToString("0.00"));
				case FileSizeFormat.GB: return string.Format("{0} GB", (doubleSize / M.Pow(divisor, 3)).ToString("0.00"));
				case FileSizeFormat.GiB: return string.Format("{0} GiB", (doubleSize / M.Pow(divisor, 3)).ToString("0.00"));
				case FileSizeFormat.MB: return string.Format("{0} MB", (doubleSize / (M.Pow(divisor, 2))).ToString("0.00"));
				case FileSizeFormat.MiB: return string.Format("{0} MiB", (doubleSize / (M.Pow(divisor, 2))).ToString("0.00"));
				case FileSizeFormat.KB: return string.Format("{0} KB", (doubleSize / (divisor)).ToString("0.00"));
				case FileSizeFormat.KiB: return string.Format("{0} KiB", (doubleSize / (divisor)).ToString("0.00"));
				// Bytes, and any value outside the enum, print the raw integer with no decimals.
				default: return string.Format("{0} Bytes", fileSize);
			}
		}


		/// <summary>
		/// Formata o tamanho de um arquivo em Bytes, conforme cultureinfo da aplicação.
		/// </summary>
		/// <param name="fileSize">Tamanho do arquivo.</param>
		/// <param name="format">Enum que define o formato de exibição do tamanho do arquivo</param>
		public static string FormatFileSize(long fileSize, FileSizeFormat format) {
			// Convert.ToUInt64 throws OverflowException for a negative size.
			return FormatFileSize(C.ToUInt64(fileSize), format);
		}


		/// <summary>
		/// Formata o tamanho de um arquivo em Bytes, conforme cultureinfo da aplicação.
		/// </summary>
		/// <param name="fileSize">Tamanho do arquivo.</param>
		/// <param name="format">Enum que define o formato de exibição do tamanho do arquivo</param>
		public static string FormatFileSize(uint fileSize, FileSizeFormat format) {
			return FormatFileSize(C.ToUInt64(fileSize), format);
		}


		/// <summary>
		/// Formata o tamanho de um arquivo em Bytes, conforme cultureinfo da aplicação.
		/// </summary>
		/// <param name="fileSize">Tamanho do arquivo.</param>
		/// <param name="format">Enum que define o formato de exibição do tamanho do arquivo</param>
		public static string FormatFileSize(int fileSize, FileSizeFormat format) {
			// Convert.ToUInt64 throws OverflowException for a negative size.
			return FormatFileSize(C.ToUInt64(fileSize), format);
		}


		/// <summary>
		/// Formata o tamanho de um arquivo em Bytes, conforme cultureinfo da aplicação.
		/// </summary>
		/// <param name="fileSize">Tamanho do arquivo.</param>
		public static string FormatFileSize(ulong fileSize) {
			// DefaultFileSizeFormat is an unset static field unless assigned, so it starts as
			// Auto, the first enum value.
			return FormatFileSize(fileSize, FileUtil.DefaultFileSizeFormat);
		}


		/// <summary>
		/// Formata o tamanho de um arquivo em Bytes, conforme cultureinfo da aplicação.
		/// </summary>
		/// <param name="fileSize">Tamanho do arquivo.</param>
		public static string FormatFileSize(long fileSize) {
			return FormatFileSize(fileSize, FileUtil.DefaultFileSizeFormat);
		}


		/// <summary>
		/// Formata o tamanho de um arquivo em Bytes, conforme cultureinfo da aplicação.
		/// </summary>
		/// <param name="fileSize">Tamanho do arquivo.</param>
		public static string FormatFileSize(uint fileSize) {
			return FormatFileSize(fileSize, FileUtil.DefaultFileSizeFormat);
		}


		/// <summary>
		/// Empties the directory.
		/// </summary>
		/// <param name="path">The path.</param>
		public static void EmptyDirectory(string path) {
			if (D.Exists(path)) {
				// The recursive delete can return before the folder is gone from disk; the loop
				// below spins until Exists reports false so that CreateDirectory does not run
				// against a folder still being removed.
				D.Delete(path, true);
				do {
				} while (D.Exists(path));
			}
			// Runs whether or not the folder existed, so the result is always an empty folder at
			// path.
			D.CreateDirectory(path);
		}


		/// <summary>
		/// Formats the size of the file.
		/// </summary>
		/// <param name="fileSize">Size of the file.</param>
		public static string FormatFileSize(int fileSize) {
			return FormatFileSize(fileSize, FileUtil.DefaultFileSizeFormat);
		}
		
		#endregion


	}


}
