/*
 * Describes one XSD source, given as a file path or an open stream, with an optional target
 * namespace. XmlValidator uses Path when it is set and Stream otherwise.
 */
using System.IO;
using System.Xml.Schema;

namespace homegrown.xml.schemas
{
	public class Schema
	{
		private string path;
		private Stream stream;
		private string ns;


		public string Path
		{
			get{return path;}
			set{path = value;}
		}

		public string Ns
		{
			get{return ns;}
			set{ns = value;}
		}

		public Stream Stream
		{
			get{return stream;}
			set{stream = value;}
		}

		public Schema(Stream s): this(s, null)
		{}
		public Schema(Stream s, string ns)
		{
			stream = s;
			this.ns = ns;
		}

		public Schema(string path): this(path, null)
		{}
		public Schema(string path, string ns)
		{
			this.path = path;
			this.ns = ns;
		}
	}
}
