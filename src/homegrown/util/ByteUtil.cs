using System;
using System.IO;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;

namespace homegrown.util
{
	/// <summary>
	/// Byte array helpers: hashes, joining, and zipping one named entry.
	/// </summary>
	public static class ByteUtil
	{
		public static bool IsEmpty(this byte[] b)
		{
			return b == null || b.Length == 0;
		}

		public static byte[] CreateMD5Hash(Stream s)
		{
			using (MD5 md5 = MD5.Create())
			{
				return md5.ComputeHash(s);
			}
		}

		public static byte[] CreateSHA1Hash(this byte[] b)
		{
			using (SHA1 sha1 = SHA1.Create())
			{
				return sha1.ComputeHash(b);
			}
		}

		/// <summary>
		/// The bytes of first followed by those of second.
		/// </summary>
		public static byte[] AppendBytes(this byte[] first, byte[] second)
		{
			byte[] result = new byte[first.Length + second.Length];
			first.CopyTo(result, 0);
			second.CopyTo(result, first.Length);
			return result;
		}

		/// <summary>
		/// Adds second to first byte by byte, modulo 256; the result is as long as first.
		/// </summary>
		public static byte[] AddBytes(this byte[] first, byte[] second)
		{
			byte[] result = new byte[first.Length];
			for (int i = 0; i < first.Length; i++)
			{
				result[i] = (byte)(first[i] + second[i]);
			}
			return result;
		}

		public static bool AreEqual(this byte[] first, byte[] second)
		{
			return System.Linq.Enumerable.SequenceEqual(first, second);
		}

		/// <summary>
		/// A zip archive that holds the bytes as one entry of the given name.
		/// </summary>
		public static byte[] Zip(string entryName, byte[] b)
		{
			MemoryStream ms = new MemoryStream();
			using (ZipOutputStream zip = new ZipOutputStream(ms))
			{
				zip.PutNextEntry(new ZipEntry(entryName));
				zip.Write(b, 0, b.Length);
				zip.CloseEntry();
			}
			return ms.ToArray();
		}

		/// <summary>
		/// The bytes of the named entry of a zip archive; throws if the archive lacks it.
		/// </summary>
		public static byte[] UnZip(string entryName, byte[] b)
		{
			using (ZipInputStream zip = new ZipInputStream(new MemoryStream(b)))
			{
				ZipEntry entry;
				while ((entry = zip.GetNextEntry()) != null)
				{
					if (entry.Name == entryName)
					{
						MemoryStream result = new MemoryStream();
						zip.CopyTo(result);
						return result.ToArray();
					}
				}
			}
			throw new InvalidDataException("Zip entry not found: " + entryName);
		}
	}
}
