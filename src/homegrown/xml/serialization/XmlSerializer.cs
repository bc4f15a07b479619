/*
 * Static helpers around the framework XmlSerializer. They serialize an object to a string through
 * an in-memory writer whose type the caller can choose, and deserialize from a string or from a
 * file.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Reflection;

namespace homegrown.xml.serialization
{
	public class XmlSerializer
	{
		/// <summary>
		/// Used by every overload called without an encoding. It is a shared mutable field, so
		/// assigning it changes the default for all callers.
		/// </summary>
		public static Encoding DefaultEncoding = Encoding.Default;
		public static string Serialize(object obj)
		{
			return Serialize(obj, XmlSerializer.DefaultEncoding);
		}
		public static string Serialize(object obj, Encoding encoding)
		{
			return Serialize(typeof(XmlTextWriter), obj, encoding);
		}

		public static string Serialize(Type xmlTextWriterType, object obj)
		{
			return Serialize(xmlTextWriterType, obj, XmlSerializer.DefaultEncoding);
		} 
		public static string Serialize(Type xmlTextWriterType, object obj, Encoding encoding)
		{
			string returnVal = null;
			MemoryStream objMemoryStream = null;
			XmlTextWriter objXmlTextWriter = null;
			try
			{
				objMemoryStream = new MemoryStream();
				
				
				// The writer type must be an XmlTextWriter with a public constructor accepting a
				// MemoryStream and an Encoding. LightXmlTextWriter's Stream overload qualifies and
				// strips the declaration and the xsd/xsi namespaces.
				objXmlTextWriter =(XmlTextWriter)xmlTextWriterType.GetConstructor(new Type[]{typeof(MemoryStream), typeof(Encoding)}).Invoke(new object[]{objMemoryStream, encoding});

				System.Xml.Serialization.XmlSerializer s = new System.Xml.Serialization.XmlSerializer(obj.GetType());
				s.Serialize(objXmlTextWriter, obj);
				// Pushes buffered output into the memory stream before its bytes are copied out.
				objXmlTextWriter.Flush();
				// Decoded with the writing encoding; the reader drops the preamble the writer put first.
				returnVal = new StreamReader(new MemoryStream(objMemoryStream.ToArray()), encoding).ReadToEnd();
			}
			finally
			{
				// Closing the writer also closes the memory stream it wraps. The stream is closed
				// on its own only if the writer was never built.
				if(objXmlTextWriter != null)
				{objXmlTextWriter.Close();}
				else if (objMemoryStream != null)
				{objMemoryStream.Close();}
			}
			return returnVal;
		}

		public static object Deserialize(Type returnType, string st)
		{
			object returnVal = null;
			XmlTextReader xmlTextReader = null;
			try
			{
				// The string is parsed as XML content, not as a URL. The null resolver set next
				// stops external DTDs and entities from being fetched.
				xmlTextReader = new XmlTextReader (st, XmlNodeType.Document, null);
				xmlTextReader.XmlResolver = null;
				System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer (returnType);
				returnVal = serializer.Deserialize (xmlTextReader);
			}
			finally
			{
				if (xmlTextReader != null)
				{xmlTextReader.Close();}
			}
			return returnVal;
		}

		public static object DeserializeFromFile(Type returnType, string filePath)
		{
			object returnVal = null;
			TextReader r = null;
			try
			{
				r = new StreamReader(filePath);
				System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(returnType);
				returnVal = serializer.Deserialize(r);
			}
			finally
			{
				if (r != null)
				{r.Close();}
			}
			return returnVal;
		}
	}
}
