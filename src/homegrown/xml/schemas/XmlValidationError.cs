/*
 * Holds one validation or schema-read message as formatted by XmlValidator, together with the
 * XmlSchemaException reported for it.
 */
using System.Xml.Schema;

namespace homegrown.xml.schemas
{
	public class XmlValidationError
	{
		private string message;
		private XmlSchemaException xmlSchemaException;

		public string Message
		{
			get{return message;}
		}

		public XmlSchemaException XmlSchemaException
		{
			get{return xmlSchemaException;}
		}

		internal XmlValidationError(string msg, XmlSchemaException ex)
		{
			message = msg;
			xmlSchemaException = ex;
		}
	}
}
