using System;
using System.Xml;
using homegrown.xml;

namespace homegrown.reflection {
	[Flags]
	public enum SerializeFlags {
		None = 0,
		/// <summary>
		/// Adds the display name of classes and properties.
		/// </summary>
		Descriptive = 1,
		SerializeDisplayName = 2,
		SerializeOriginalValue = 4
	}

	/// <summary>
	/// How a library reads and writes property values: by reflection or through emitted proxies.
	/// </summary>
	public enum PropertyAccessType {
		Reflection,
		PropertyProxy,
		ClassProxy
	}

	/// <summary>
	/// Emitted by Library for one property.
	/// </summary>
	public interface IPropertyProxy {
		object GetValue( object o );
		void SetValue( object o, object v );
	}

	/// <summary>
	/// Emitted by Library for one class; properties are chosen by name.
	/// </summary>
	public interface IClassProxy {
		object GetPropertyValue( string name, object o );
		void SetPropertyValue( string name, object v, object o );
	}

	/// <summary>
	/// An object that writes its own XML instead of Class' property loop.
	/// </summary>
	public interface IXmlSerializable {
		XmlElement Serialize( Class c, Document doc );
	}

	public interface IXmlDeserializable {
		void Deserialize( Class c, XmlElement e );
	}
}
