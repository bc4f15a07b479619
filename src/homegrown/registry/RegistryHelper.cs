using Microsoft.Win32;
using System;
using System.Collections;
using System.Reflection;

using homegrown.xml;


namespace homegrown.registry
{
	public class RegistryHelper
	{
		public static void SaveValue(string name, object v, RegistryKey parent)
		{
			parent.SetValue(name, v);
		}

		public static object LoadValue(string name, RegistryKey parent)
		{
			return parent.GetValue(name);
		}

		public static object LoadValue(string name, object d, RegistryKey parent)
		{
			object t = LoadValue(name, parent);

			if (t == null)
				return d;

			return t;
		}

		public static RegistryKey OpenOrCreate(string name)
		{
			return OpenOrCreate(name, Registry.CurrentUser);
		}

		/// <summary>
		/// Opens the subkey writable so callers can save into it; creates it only when it does not
		/// exist yet.
		/// </summary>
		public static RegistryKey OpenOrCreate(string name, RegistryKey parent)
		{
			RegistryKey k = parent.OpenSubKey(name, true);

			if (k == null)
				k = parent.CreateSubKey(name);

			return k;
		}

		public static void SaveProperty(PropertyInfo p, object o, RegistryKey parent)
		{
			if (! p.CanWrite) return;


			if (p.PropertyType.IsValueType ||
				p.PropertyType.FullName == "System.String")
			{
				parent.SetValue(p.Name, p.GetValue(o, null));
				return;
			}

			if (p.PropertyType.IsSubclassOf(
				Type.GetType("System.Collections.CollectionBase")))
			{
				CollectionBase cl = 
					(CollectionBase) p.GetValue(o, null);
				// Each item is saved as its own subkey of a key named after the property under parent.
				RegistryKey k = OpenOrCreate(p.Name, parent);
				if (cl != null)
					foreach (object item in cl)
						SaveObject(item, k);
				k.Close();

				return;
			}

			// Any other reference type is saved as its own subkey under parent, keyed by its Name
			// property or its type name; a null value is skipped, as LoadProperty skips it.
			object v = p.GetValue(o, null);
			if (v != null)
				SaveObject(v, parent);
		}

		/// <summary>
		/// Writes every public property of o into a subkey named by KeyName. Name is skipped
		/// because it already names the key.
		/// </summary>
		public static void SaveObject(object o, RegistryKey parent)
		{
			RegistryKey k = OpenOrCreate(KeyName(o), parent);

			PropertyInfo[] pa = o.GetType().GetProperties();

			for (int i = 0; i < pa.GetLength(0); i++)
			{
				if (! pa[i].Name.Equals("Name"))
					SaveProperty(pa[i], o, k);
			}

			k.Close();
		}

		public static void LoadProperty(PropertyInfo p, object o,
			RegistryKey parent)
		{
			if (! p.CanWrite) return;


			// Enums come back as their stored name string; an absent value leaves the property
			// untouched.
			if (p.PropertyType.IsEnum)
			{
				Type t = p.PropertyType;
				string v = (string) parent.GetValue(p.Name);

				if (v != null)
				{
					p.SetValue(o, Enum.Parse(t, v), null);
				}
			}
			else if (p.PropertyType.IsValueType ||
				p.PropertyType.FullName.Equals("System.String"))
			{
				switch (p.PropertyType.FullName)
				{
					case "System.Boolean":

						// Booleans read back as the strings "True"/"False", so they are parsed; a
						// missing value throws here.
						p.SetValue(o, Boolean.Parse(parent.GetValue(p.Name).ToString()), null);
						break;

					default:

						// Other value types and strings are converted from what was stored, e.g. the
						// text of a double or DateTime; a missing value passes null, which sets a
						// value type to its default.
						object v = parent.GetValue(p.Name);
						p.SetValue(o, v == null ? null : Convert.ChangeType(v, p.PropertyType), null);
						break;
				}
			}
			// if it is a subclass of 'CollectionBase'
			else if (p.PropertyType.IsSubclassOf(
				Type.GetType("System.Collections.CollectionBase")))
			{
				// Do nothing; the items are saved but not read back
			}
			else // must be some other type, so we recursively call LoadObject
			{
				object o1 = p.GetValue(o, null);

				if (o1 != null)
				{
					LoadObject(o1, parent);
				}
			}
		}

		public static void LoadObject(object o, RegistryKey parent)
		{
			// Opened read-only; if the key is absent the object keeps its current values.
			RegistryKey k = parent.OpenSubKey(KeyName(o));

			if (k != null)
			{
				PropertyInfo[] pa = o.GetType().GetProperties();

				for (int i = 0; i < pa.GetLength(0); i++)
				{
					if (! pa[i].Name.Equals("Name"))
						LoadProperty(pa[i], o, k);
				}
			}
		}

		/// <summary>
		/// Uses the object's Name property value when present and non-null, otherwise the short
		/// type name, e.g. "VersionInfo".
		/// </summary>
		private static string KeyName(object o)
		{
			string s = "";

			PropertyInfo np = o.GetType().GetProperty("Name");
			object nv = np != null ? np.GetValue(o, null) : null;

			if (nv != null)
				s += nv.ToString();
			else
				s += o.GetType().Name;

			return s;
		}

		public static void ClearKey(string name)
		{
			RegistryKey k = Registry.CurrentUser.OpenSubKey(name, true);

			if (k != null)
				ClearKey(k);
		}

		/// <summary>
		/// Empties the key but keeps the key itself; k must have been opened writable.
		/// </summary>
		public static void ClearKey(RegistryKey k)
		{
			string[] values = k.GetValueNames();

			for (int i = 0; i < values.GetLength(0); i++)
				k.DeleteValue(values[i]);

			values = k.GetSubKeyNames();

			for (int i = 0; i < values.GetLength(0); i++)
				k.DeleteSubKeyTree(values[i]);
		}

		public static object GetValue(RegistryKey key, string name,
			object def)
		{
			object o = key.GetValue(name);

			if (o == null)
				return def;

			return o;
		}

	}
}
