/*
 * Holds a parsed template as an ordered list of elements, which TemplateParser fills through
 * Elements, and renders it by letting each element write to a TextWriter in list order. Text
 * elements write their text unchanged. Variable elements look up a key in the context Hashtable,
 * can follow a dotted chain of properties by reflection, and write the value, optionally through a
 * format string. The string overloads render into a StringWriter built with the given provider
 * (current culture by default), and that provider applies to the formatted writes.
 */
using System;
using System.IO;
using System.Security;
using System.Reflection;
using System.Globalization;
using System.Collections;

namespace homegrown.text.template 
{
	public class Template
	{
		private readonly ArrayList elements;

		public Template()
		{
			this.elements = new ArrayList();
		}

		internal IList Elements { get { return elements; } }

		public void Render(Hashtable context, TextWriter tw)
		{
			foreach(AbstractTemplateElement elem in Elements)
			{
				elem.Apply(context, tw);
			}
		}

		public string Render(Hashtable context)
		{
			return Render(context, CultureInfo.CurrentCulture);
		}

		public string Render(Hashtable context, IFormatProvider provider)
		{
			StringWriter sw = new StringWriter(provider);
			Render(context, sw);
			return sw.ToString();
		}

		public abstract class AbstractTemplateElement
		{ 
			public abstract void Apply(Hashtable context, TextWriter tw);
		}

		public class TextElement : AbstractTemplateElement
		{
			private string text;

			public TextElement(string text)
			{
				this.text = text;
			}

			public override void Apply(Hashtable context, TextWriter tw)
			{
				tw.Write(this.text);
			}
		}

		public class VariableElement : AbstractTemplateElement
		{
			private string variableKey;
			private string stringFormat;
			private string[] variablePath;

			/// <summary>
			/// Splits at the first colon. With a flat prefix, the rest becomes the key verbatim,
			/// with no path and no format; otherwise the rest becomes the format. What remains
			/// splits at dots into a key and a property path, both lower-cased. For example,
			/// Order.Total:N2 gives key order, path [total] and format N2.
			/// </summary>
			public VariableElement(string variable)
			{
				int index = variable.IndexOf(":");
				if(index != -1)
				{
					if(variable.Substring(0, index) == "flat")
					{
						this.variableKey = variable.Substring(index + 1);
						return;
					}

					this.stringFormat = variable.Substring(index + 1);
					variable = variable.Substring(0, index);
				}
				index = variable.IndexOf(".");

				if(index != -1)
				{
					this.variableKey = variable.Substring(0, index).ToLower();
					this.variablePath = variable.Substring(index + 1).ToLower().Split('.');
				}
				else
				{
					this.variableKey = variable.ToLower();
				}
			}

			public override void Apply(Hashtable context, TextWriter tw)
			{
				// A lower-cased key only matches when a case-sensitive Hashtable stores its keys
				// in lower case. A missing or null value writes nothing.
				object obj = context[variableKey];
				if(obj == null)
					return;

				if(variablePath != null)
				{
					object o = GetValue(obj, 0);
					if(o != null)
					{
						if(stringFormat != null)
							tw.Write("{0:" + stringFormat + "}", o);
						else
							tw.Write(o);
					}
				}
				else
				{
					if(stringFormat != null)
						tw.Write("{0:" + stringFormat + "}", obj);
					else
						tw.Write(obj);
				}
			}

			private object GetValue(object o, int index)
			{
				string propertyName = variablePath[index];
				const BindingFlags flags = BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public;
				// The case-insensitive lookup lets the lower-cased path match public properties of
				// any casing. A missing property, or a null value part-way along the path, ends
				// the walk with null, so nothing is written.
				PropertyInfo pi = o.GetType().GetProperty(propertyName, flags);
				if(pi == null)
				{
					return null;
				}

				MethodInfo getter = pi.GetGetMethod();
				object result = getter.Invoke(o, new object[0]);
				if(result != null && index + 1 < variablePath.Length)
					return GetValue(result, index + 1);
				return result;
			}
		}
	}
}
