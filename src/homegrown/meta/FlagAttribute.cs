/*
 * Declares marker attributes that reflection code can look up. Most derive from FlagAttribute, so
 * each use carries an explicit true or false in FlagSet instead of meaning something just by being
 * present. The rest are presence-only markers with no value. Apart from UseReportStorageAttribute,
 * which targets classes, all are limited to properties.
 */
using System;
using System.Reflection;

namespace homegrown.meta
{
	// Used for properties...
	[AttributeUsage(AttributeTargets.Property)]
	public class DependencyAttribute : Attribute {}


	[AttributeUsage(AttributeTargets.Property)]
	public class FlagAttribute : Attribute
	{
		private bool flagSet;

		public bool FlagSet
		{
			get{return flagSet;}
			set{flagSet = value;}
		}

		public FlagAttribute(bool f)
		{
			flagSet = f;
		}
	}

	/// <summary>
	/// No AttributeUsage is declared here, but AttributeUsage is inherited, so the property-only
	/// limit from FlagAttribute applies. The same holds for IsHtmlFormAttribute.
	/// </summary>
	public class AutoCreateAttribute : FlagAttribute
	{

		public AutoCreateAttribute(bool flag) : base(flag) {}
		
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class DoNotLoadAttribute : FlagAttribute
	{
		public DoNotLoadAttribute(bool f) : base(f){}
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class DoNotPersistAttribute : FlagAttribute
	{
		public DoNotPersistAttribute(bool f) : base(f){}
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class DoNotSerializeAttribute : FlagAttribute
	{
		public DoNotSerializeAttribute(bool f) : base(f){}
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class ForceXmlSerialize : FlagAttribute
	{
		public ForceXmlSerialize(bool f) : base(f){}
	}

	public class IsHtmlFormAttribute : FlagAttribute
	{
		public IsHtmlFormAttribute(bool flag) : base(flag) {}
	}

	// Used for properties...
	[AttributeUsage(AttributeTargets.Property)]
	public class LiveSerializeAttribute : Attribute {}

	// Used for properties...
	[AttributeUsage(AttributeTargets.Property)]
	public class LiveStorageUpdateAttribute : Attribute {}

	[AttributeUsage(AttributeTargets.Property)]
	public class SerializeDefaultValueAttribute : FlagAttribute
	{
		public SerializeDefaultValueAttribute(bool f) : base(f){}
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class StoreAttribute : FlagAttribute
	{
		public StoreAttribute(bool f) : base(f){}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class UseReportStorageAttribute : Attribute
	{
		/// <summary>
		/// Passing true for inherit makes this also return true when only a base class of t carries
		/// the attribute.
		/// </summary>
		public static bool IsDefined(Type t)
		{
			return System.Attribute.IsDefined(t, typeof(UseReportStorageAttribute), true);
		}
	}
}
