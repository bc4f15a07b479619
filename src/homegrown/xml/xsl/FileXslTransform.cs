using System;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using homegrown.io;

namespace homegrown.xml.xsl
{
	/// <summary>
	/// Loads a stylesheet from disk and reloads it whenever the file is written or created, so
	/// running transformations pick up edits without a restart.
	/// </summary>
	public class FileXslTransform : IDisposable {
		private string _xslPath;
		private string _xslNameFile;
		/// <summary>
		/// Guards both reloads and transforms, so a transform never runs against a half-loaded
		/// stylesheet.
		/// </summary>
		private object _sync;
		private System.Text.Encoding encoding = System.Text.Encoding.Unicode;

		private XslTransform _xslTransform = null;


		private XsltArgumentList _xsltArgumentList = null;

		private FileSystemWatcher _fileSystemWatcher = null;


		private bool _disposed = false;


		/// <summary>
		/// Gets the XSLT Path.
		/// </summary>
		/// <value>The XSLT Path.</value>
		public string XslPath {
			get {
				return _xslPath;
			}
		}

		/// <summary>
		/// Gets the XSLT Name File.
		/// </summary>
		/// <value>The XSLT Name File.</value>
		public string XslNameFile {
			get {
				return _xslNameFile;
			}
		}

		/// <summary>
		/// Gets the XSLT File Path.
		/// </summary>
		/// <value>The XSLT File Path.</value>
		public string XslFilePath {
			get {
				// Plain concatenation: the path must end with a directory separator, e.g.
				// "C:\xsl\" + "page.xsl".
				return _xslPath + _xslNameFile;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FileXslTransform"/> class.
		/// </summary>
		/// <param name="xslPath">The XSLT path.</param>
		/// <param name="xslNameFile">The XSLT name file.</param>
		public FileXslTransform(string xslPath, string xslNameFile) : this (xslPath, xslNameFile, null) {
		}

		/// <summary>
		/// clase que aplica transformación XSLT basada en la carga dinámico de archivos
		/// </summary>
		/// <param name="xslPath">ruta a hr_file.xml</param>
		/// <param name="xslNameFile">nombre de archivo de transformación, debe validad hr_file.xml como XSD</param>
		/// <param name="xsltArgumentList">Argumentos de la transformación</param>
		public FileXslTransform(string xslPath, string xslNameFile, XsltArgumentList xsltArgumentList) {
			try {
				_xslPath = xslPath;
				_xslNameFile = xslNameFile;

				_sync = new object();

				_xslTransform = new XslTransform();

				_xsltArgumentList = xsltArgumentList;
				 
				// The watcher is set up before the first load, so a write that happens during the
				// initial load still raises a reload.
				_fileSystemWatcher = new FileSystemWatcher();
				_fileSystemWatcher.Path = _xslPath;
				_fileSystemWatcher.Filter = _xslNameFile;
				_fileSystemWatcher.EnableRaisingEvents = true;
				_fileSystemWatcher.IncludeSubdirectories = false;
				_fileSystemWatcher.NotifyFilter = NotifyFilters.LastWrite;
						
				_fileSystemWatcher.Changed += new FileSystemEventHandler(loadFileToXslTransform);
				_fileSystemWatcher.Created += new FileSystemEventHandler(loadFileToXslTransform);
			
				// The first load runs synchronously, so a missing or invalid stylesheet fails the
				// constructor itself.
				loadFileToXslTransform(this, null);
			}
			catch {
				// Releases the watcher when construction fails, because the caller never receives
				// an instance it could dispose.
				this.Dispose(true);

				throw;
			}		
		}

		/// <summary>
		/// carga la transformación XSLT en memoria
		/// </summary>
		/// <param name="sender">objeto que desencadena el evento</param>
		/// <param name="e">argumento del evento</param>
		private void loadFileToXslTransform(object sender, FileSystemEventArgs e) {
			// The watcher raises events on a pool thread, often several for one save; each reload
			// takes the lock, so transforms wait for it to finish.
			lock (_sync) {
				if (e == null) {
					_xslTransform.Load( XslFilePath );
					return;
				}
				try {
					// A watcher reload builds a new stylesheet and swaps it in only when it loads
					// completely; otherwise the previous one stays and a later event reloads it.
					XslTransform loaded = new XslTransform();
					loaded.Load( XslFilePath );
					_xslTransform = loaded;
				}
				catch (Exception) {
				}
			}
		}

		public void Transform(IXPathNavigable input, XmlWriter output) {
			lock (_sync)
				_xslTransform.Transform(input, _xsltArgumentList, output, null);
		}
		public void Transform(IXPathNavigable input, Stream output) {
			lock (_sync)
				_xslTransform.Transform(input, _xsltArgumentList, output, null);
		}
		public void Transform(IXPathNavigable input, TextWriter output) {
			lock (_sync)
				_xslTransform.Transform(input, _xsltArgumentList, output, null);
		}
		public XmlReader Transform(IXPathNavigable input) {
			lock (_sync)
				return _xslTransform.Transform(input, _xsltArgumentList, (XmlResolver)null);
		}

		public void Transform(XPathNavigator input, TextWriter output) {
			lock (_sync)
				_xslTransform.Transform(input, _xsltArgumentList, output, null);
		}
		public void Transform(XPathNavigator input, Stream output) {
			lock (_sync)
				_xslTransform.Transform(input, _xsltArgumentList, output, null);
		}
		public void Transform(XPathNavigator input, XmlWriter output) {
			lock (_sync)
				_xslTransform.Transform(input, _xsltArgumentList, output, null);
		}
		public XmlReader Transform(XPathNavigator input) {
			lock (_sync)
				return _xslTransform.Transform(input, _xsltArgumentList, (XmlResolver)null);
		}

		public string TransformToString(XPathNavigator input) {
			string res = null;
			StreamReader reader = null;
			// The transform writes into memory, which is then rewound and read back as text.
			Stream stream = new MemoryStream();

			try {
				this.Transform(input, stream);

				stream.Position = 0;

				reader = new StreamReader(stream);
				res = reader.ReadToEnd();
			}
			finally {
				// Closing the reader also closes the stream beneath it; the stream is closed
				// directly only when the reader was never created.
				if (reader!= null)
					reader.Close();
				else
					if (stream != null) {
						stream.Close();
					}
			}

			return res;
		}

		public string TransformToString(IXPathNavigable input) {
			string res = null;
			StreamReader reader = null;
			Stream stream = new MemoryStream();

			try {
				this.Transform(input, stream);

				stream.Position = 0;

				reader = new StreamReader(stream);
				res = reader.ReadToEnd();
			}
			finally {
				if (reader!= null)
					reader.Close();
				else
					if (stream != null)
						stream.Close();
			}

			return res;
		}

		public void Dispose() {
			Dispose(true);

			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Sets the fields to null even when called from a finalizer; the watcher itself is
		/// disposed only when disposing is true.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if (!this._disposed) {
				if (disposing) {
					if (_fileSystemWatcher != null)
						_fileSystemWatcher.Dispose();  
				}

				_fileSystemWatcher = null;
				_xslTransform = null;
				_xsltArgumentList = null;


				_disposed = true;
			}
		}
	}
}
