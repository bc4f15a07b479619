/*
 * Validates an XML document against one or more XSD schemas and can also deserialize it with the
 * framework XmlSerializer while reading it. Every public overload reduces to a document reader
 * plus a collection of Schema objects. Each run clears the result list, checks the collection,
 * wraps the document reader in a validating reader and drains it. Errors from schema loading and
 * from validation both land in the result list through one handler. After the readers close, a
 * non-empty list raises XmlSchemaException if ThrowExceptionWhenValidating is set.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace homegrown.xml.schemas
{
	public class XmlValidator
	{
		/// <summary>
		/// The current run's document reader. createXmlValidationReader wraps it and the error
		/// handler reads its position, so it must be set before either is used.
		/// </summary>
		private XmlTextReader xmlReader = null;
		/// <summary>
		/// Cleared at the start of each run and filled with XmlValidationError items. The Result
		/// setter can swap in another list, which later runs then use.
		/// </summary>
		private IList resultList = null;
		private bool throwExceptionWhenValidating = false;

		public IList Result
		{
			get{return resultList;}
			set{resultList = value;}
		}

		public bool ThrowExceptionWhenValidating
		{
			get{return throwExceptionWhenValidating;}
			set{throwExceptionWhenValidating = value;}
		}
		
		public XmlValidator():this(false)
		{}

		public XmlValidator(bool throwExceptionWhenValidating)
		{
			this.resultList = new ArrayList();
			this.throwExceptionWhenValidating = throwExceptionWhenValidating;
		}

		public void Validate(string xmlPath, string xsdPath)
		{
			Validate(xmlPath, xsdPath, null);
		}
		public void Validate(string xmlPath, string xsdPath, string xsdTargetNamespace)
		{
			Validate(xmlPath, new Schema(xsdPath, xsdTargetNamespace)); 
		}
		public void Validate(string xmlPath, Schema schema)
		{
			Validate(xmlPath, transformSchemaCollection(schema));
		}
		/// <summary>
		/// The XmlTextReader opened on the path is closed when the run ends.
		/// </summary>
		public void Validate(string xmlPath, ICollection schemas)
		{
			Validate(new XmlTextReader(xmlPath), schemas);
		}

		public void Validate(XmlTextReader xmlTextReader, string xsdPath)
		{
			Validate(xmlTextReader, xsdPath, null);
		}
		public void Validate(XmlTextReader xmlTextReader, string xsdPath, string xsdTargetNamespace)
		{
			Validate(xmlTextReader, new Schema(xsdPath, xsdTargetNamespace));
		}
		public void Validate(XmlTextReader xmlTextReader, Schema schema)
		{
			Validate(xmlTextReader, transformSchemaCollection(schema));
		}
		private void Validate(XmlTextReader xmlTextReader, ICollection schemas)
		{
			resultList.Clear();
			validateSchemas(schemas);
			// Must come before createXmlValidationReader, which wraps this field rather than its
			// parameter.
			this.xmlReader = xmlTextReader;
			XmlValidatingReader vr = null;
			try
			{
				// Reading to the end drives validation. Because a handler is attached, schema
				// errors go to the handler instead of stopping the read, though malformed XML
				// still throws.
				vr = createXmlValidationReader(xmlTextReader, schemas);
				while(vr.Read());
			}
			finally
			{
				// Closes the validating reader when it was built. If building it failed, the
				// document reader is closed directly.
				if(vr != null)
				{vr.Close();}
				else if(xmlReader != null)
				{xmlReader.Close();}
			}
			if (throwExceptionWhenValidating && resultList.Count > 0)
			{throw new XmlSchemaException(this.ResultToString());}
		}

		public object ValidateAndDeserialize(string xmlPath, string xsdPath, Type type)
		{
			return ValidateAndDeserialize(xmlPath, xsdPath, null, type);
		}
		public object ValidateAndDeserialize(string xmlPath, string xsdPath, string xsdTargetNamespace, Type type)
		{
			return ValidateAndDeserialize(xmlPath, new Schema(xsdPath, xsdTargetNamespace), type);
		}
		public object ValidateAndDeserialize(string xmlPath, Schema schema, Type type)
		{
			return ValidateAndDeserialize(xmlPath, transformSchemaCollection(schema), type);
		}
		public object ValidateAndDeserialize(string xmlPath, ICollection schemas, Type type)
		{
			return ValidateAndDeserialize(new XmlTextReader(xmlPath), schemas, type);
		}

		public object ValidateAndDeserialize(XmlTextReader xmlTextReader, string xsdPath, Type type)
		{
			return ValidateAndDeserialize(xmlTextReader, xsdPath, null, type);
		}
		public object ValidateAndDeserialize(XmlTextReader xmlTextReader, string xsdPath, string xsdTargetNamespace, Type type)
		{
			return ValidateAndDeserialize(xmlTextReader, new Schema(xsdPath, xsdTargetNamespace), type);
		}
		public object ValidateAndDeserialize(XmlTextReader xmlTextReader, Schema schema, Type type)
		{
			return ValidateAndDeserialize(xmlTextReader, transformSchemaCollection(schema), type);
		}
		public object ValidateAndDeserialize(XmlTextReader xmlTextReader, ICollection schemas, Type type)
		{
			object obj = null;
			resultList.Clear();
			validateSchemas(schemas);
			this.xmlReader = xmlTextReader;
			XmlValidatingReader vr = null;
			try
			{
				vr = createXmlValidationReader(xmlTextReader, schemas);
				// Deserializing through the validating reader validates and builds the object in
				// one pass. When throwing is off, a returned object can still come with errors in
				// Result.
				XmlSerializer serializer = new XmlSerializer(type);
				obj = serializer.Deserialize(vr);
			}
			finally
			{
				if(vr != null)
				{vr.Close();}
				else if(xmlReader != null)
				{xmlReader.Close();}
			}
			if (throwExceptionWhenValidating && resultList.Count > 0)
			{throw new XmlSchemaException(this.ResultToString());}
			return obj;
		}

		public string ResultToString()
		{
			StringBuilder sb = new StringBuilder();
			foreach(XmlValidationError e in resultList)
			{
				sb.Append(string.Format("{0}{1}", e.Message, Environment.NewLine));
			}
			return sb.ToString();
		}

		/// <summary>
		/// Rejects a null or empty schema collection before any reader is opened.
		/// </summary>
		private void validateSchemas(ICollection schemas)
		{
			if (schemas == null)
			{ throw new ArgumentNullException("schemas");}
			if (schemas.Count == 0)
			{ throw new ArgumentException("schemas must define the xsd");}
		}

		private XmlValidatingReader createXmlValidationReader(XmlTextReader xmlTextReader, ICollection schemas)
		{
			XmlValidatingReader vr = new XmlValidatingReader(xmlReader);
			vr.ValidationType = ValidationType.Schema;
			vr.ValidationEventHandler += new ValidationEventHandler(ValidationEventHandlerError);
			vr.Schemas.Add(createXmlSchemaCollection(schemas));
			return vr;
		}

		private XmlSchemaCollection createXmlSchemaCollection(ICollection schemas)
		{
			XmlSchemaCollection xsc = new XmlSchemaCollection();
			XmlSchema xs = null;
			// Each item must be a Schema. A path wins over a stream, and each schema reader is
			// closed even when reading or adding the schema throws.
			foreach(Schema schema in schemas)
			{
				XmlTextReader schemaReader = null;
				try
				{
					if (schema.Path != null)
					{schemaReader = new XmlTextReader(schema.Path);}
					else if (schema.Stream != null)
					{schemaReader = new XmlTextReader(schema.Stream);}
					xs = XmlSchema.Read(schemaReader, new ValidationEventHandler(ValidationEventHandlerError));
					xsc.Add(xs);
				}
				finally
				{
					if(schemaReader != null)
					{schemaReader.Close();}
				}
			}
			return xsc;
		}

		private ICollection transformSchemaCollection(Schema schema)
		{
			ArrayList list = new ArrayList();
			list.Add(schema);
			return list;
		}

		private void ValidationEventHandlerError(object sender, ValidationEventArgs args)
		{
			string vmsg = "[{0},{1}]{2}. {3}";
			string msgXsd;
			// Line and position come from the document reader, so errors raised while schemas load
			// show the document's position, not the schema's. For example, a message reads
			// "[3,5]Error. text".
			msgXsd = string.Format(vmsg, xmlReader.LineNumber, xmlReader.LinePosition, args.Severity.ToString(), args.Message);
			resultList.Add(new XmlValidationError(msgXsd, args.Exception));
		}
	}
}
