/*
 * Applies an XSLT stylesheet to an XML input and returns the result as a string, as a Document
 * parsed from that string, or as a UTF-8 file. Each input can be a Document, a file name or a
 * Stream. File and stream arguments are loaded into Documents first, and every overload ends in
 * one of three string-producing Transform methods chosen by the XML argument's kind. The whole
 * output is built in memory before any reparse or file write.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace homegrown.xml 
{
	public class Transformer 
	{ 
		/// <summary>
		/// StringWriter reports UTF-16 by default. Overriding Encoding makes the XML declaration
		/// emitted by the transform say UTF-8, which matches the bytes TransformToFile writes.
		/// </summary>
		private sealed class Utf8StringWriter : StringWriter
		{
			public Utf8StringWriter(StringBuilder sb) : base(sb) {}
			public override System.Text.Encoding Encoding { get { return System.Text.Encoding.UTF8; } }
		}

		/// <summary>
		/// Loads the stylesheet with an XmlUrlResolver, so xsl:include, xsl:import and document()
		/// can resolve URIs. The file- and stream-based XML overloads below pass a null resolver,
		/// under which such external references are not resolved.
		/// </summary>
		public static string Transform(Document xml, Document xsl) 
		{ 
			XslTransform transform = new XslTransform();
			XmlUrlResolver resolver = new XmlUrlResolver();
			transform.Load(xsl, resolver, null); 
			StringBuilder sb = new StringBuilder();
			StringWriter sw = new Utf8StringWriter(sb);
			// The null argument list leaves every xsl:param at its default.
			transform.Transform(xml, null, sw, null);
			return sb.ToString();
		} 
		 
		/// <summary>
		/// Loads the stylesheet file through Document.LoadFile and defers to the Document overload,
		/// so the resolver above applies.
		/// </summary>
		public static string Transform(Document xml, string xslFileName) 
		{
			
			Document xsl = Document.LoadFile(xslFileName);
			return Transform(xml, xsl);
		} 

		public static string Transform(Document xml, Stream xslStream) 
		{ 
			Document xsl = Document.LoadStream(xslStream);
			return Transform(xml, xsl);
		} 
		 
		/// <summary>
		/// The output string goes to Document.LoadText, so the result only becomes a Document when
		/// the stylesheet emits text that method can parse.
		/// </summary>
		public static Document TransformToDocument(Document xml, Document xsl) 
		{ 
			return Document.LoadText(Transform(xml, xsl));
		} 
		
		public static Document TransformToDocument(Document xml, string xslFileName) 
		{ 
			return Document.LoadText(Transform(xml, xslFileName));
		} 

		public static Document TransformToDocument(Document xml, Stream xslStream) 
		{ 
			return Document.LoadText(Transform(xml, xslStream));
		} 

		/// <summary>
		/// File.Create creates or truncates the output file before the transformation runs. The
		/// file is then filled with the UTF-8 bytes of the result string.
		/// </summary>
		public static void TransformToFile(Document xml, Document xsl, string outputFileName) 
		{ 
			FileStream fs = File.Create(outputFileName);
			byte[] buffer = Encoding.UTF8.GetBytes(Transform(xml, xsl));
			// GetLength(0) is the byte count of the one-dimensional buffer, so the whole encoded
			// result is written.
			fs.Write(buffer, 0, buffer.GetLength(0));
			fs.Flush();
			fs.Close();
		} 

		public static void TransformToFile(Document xml, string xslFileName, string outputFileName) 
		{ 
			FileStream fs = File.Create(outputFileName);
			byte[] buffer = Encoding.UTF8.GetBytes(Transform(xml, xslFileName));
			fs.Write(buffer, 0, buffer.GetLength(0));
			fs.Flush();
			fs.Close();
		} 

		public static void TransformToFile(Document xml, Stream xslStream, string outputFileName) 
		{ 
			FileStream fs = File.Create(outputFileName);
			byte[] buffer = Encoding.UTF8.GetBytes(Transform(xml, xslStream));
			fs.Write(buffer, 0, buffer.GetLength(0));
			fs.Flush();
			fs.Close();
		} 

		/// <summary>
		/// Same steps as the Document-input overload, but the XML is loaded from the file first and
		/// the stylesheet is loaded with no resolver.
		/// </summary>
		public static string Transform(string xmlFileName, Document xsl)
		{
			Document xml = Document.LoadFile(xmlFileName);
			XslTransform transform = new XslTransform();
			transform.Load(xsl, null, null); 
			StringBuilder sb = new StringBuilder();
			StringWriter sw = new Utf8StringWriter(sb);
			transform.Transform(xml, null, sw, null);
			return sb.ToString();
		} 
		/// <summary>
		/// A stylesheet given by file name or stream is loaded into a Document and passed to the
		/// overload above.
		/// </summary>
		public static string Transform(string xmlFileName, string xslFileName)
		{ 
			Document xsl = Document.LoadFile(xslFileName);
			return Transform(xmlFileName, xsl);
		} 
		public static string Transform(string xmlFileName, Stream xslStream) 
		{ 
			Document xsl = Document.LoadStream(xslStream);
			return Transform(xmlFileName, xsl);
		} 
		 
		/// <summary>
		/// These three reparse the string result, as the Document-input group does.
		/// </summary>
		public static Document TransformToDocument(string xmlFileName, Document xsl) 
		{ 
			return Document.LoadText(Transform(xmlFileName, xsl));
		} 
		public static Document TransformToDocument(string xmlFileName, string xslFileName) 
		{ 
			return Document.LoadText(Transform(xmlFileName, xslFileName));
		} 
		public static Document TransformToDocument(string xmlFileName, Stream xslStream) 
		{ 
			return Document.LoadText(Transform(xmlFileName, xslStream));
		} 

		/// <summary>
		/// Each of these writes the UTF-8 encoding of the matching string overload's result to
		/// outputFileName.
		/// </summary>
		public static void TransformToFile(string xmlFileName, Document xsl, string outputFileName) 
		{ 
			FileStream fs = File.Create(outputFileName);
			byte[] buffer = Encoding.UTF8.GetBytes(Transform(xmlFileName, xsl));
			fs.Write(buffer, 0, buffer.GetLength(0));
			fs.Flush();
			fs.Close();
		} 
		public static void TransformToFile(string xmlFileName, string xslFileName, string outputFileName) 
		{ 
			FileStream fs = File.Create(outputFileName);
			byte[] buffer = Encoding.UTF8.GetBytes(Transform(xmlFileName, xslFileName));
			fs.Write(buffer, 0, buffer.GetLength(0));
			fs.Flush();
			fs.Close();
		} 
		public static void TransformToFile(string xmlFileName, Stream xslStream, string outputFileName) 
		{ 
			FileStream fs = File.Create(outputFileName);
			byte[] buffer = Encoding.UTF8.GetBytes(Transform(xmlFileName, xslStream)); 
			fs.Write(buffer, 0, buffer.GetLength(0));
			fs.Flush();
			fs.Close();
		} 

		/// <summary>
		/// Loads the XML through Document.LoadStream, then transforms exactly as the file-name
		/// overload does, again with no resolver.
		/// </summary>
		public static string Transform(Stream xmlStream, Document xsl)
		{
			Document xml = Document.LoadStream(xmlStream);
			XslTransform transform = new XslTransform();
			transform.Load(xsl, null, null); 
			StringBuilder sb = new StringBuilder();
			StringWriter sw = new Utf8StringWriter(sb);
			transform.Transform(xml, null, sw, null);
			return sb.ToString();
		} 
		public static string Transform(Stream xmlStream, string xslFileName)
		{ 
			Document xsl = Document.LoadFile(xslFileName);
			return Transform(xmlStream, xsl);
		} 
		public static string Transform(Stream xmlStream, Stream xslStream) 
		{ 
			Document xsl = Document.LoadStream(xslStream);
			return Transform(xmlStream, xsl);
		} 
		 
		/// <summary>
		/// Stream-input counterparts of the conversions above.
		/// </summary>
		public static Document TransformToDocument(Stream xmlStream, Document xsl) 
		{ 
			return Document.LoadText(Transform(xmlStream, xsl));
		} 
		public static Document TransformToDocument(Stream xmlStream, string xslFileName) 
		{ 
			return Document.LoadText(Transform(xmlStream, xslFileName));
		} 
		public static Document TransformToDocument(Stream xmlStream, Stream xslStream) 
		{ 
			return Document.LoadText(Transform(xmlStream, xslStream));
		} 

		public static void TransformToFile(Stream xmlStream, Document xsl, string outputFileName) 
		{ 
			FileStream fs = File.Create(outputFileName);
			byte[] buffer = Encoding.UTF8.GetBytes(Transform(xmlStream, xsl));
			fs.Write(buffer, 0, buffer.GetLength(0));
			fs.Flush();
			fs.Close();
		} 
		public static void TransformToFile(Stream xmlStream, string xslFileName, string outputFileName) 
		{ 
			FileStream fs = File.Create(outputFileName);
			byte[] buffer = Encoding.UTF8.GetBytes(Transform(xmlStream, xslFileName));
			fs.Write(buffer, 0, buffer.GetLength(0));
			fs.Flush();
			fs.Close();
		} 
		public static void TransformToFile(Stream xmlStream, Stream xslStream, string outputFileName) 
		{ 
			FileStream fs = File.Create(outputFileName);
			byte[] buffer = Encoding.UTF8.GetBytes(Transform(xmlStream, xslStream)); 
			fs.Write(buffer, 0, buffer.GetLength(0));
			fs.Flush();
			fs.Close();
		} 

	} 
} 
