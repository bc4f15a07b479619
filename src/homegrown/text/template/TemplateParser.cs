using System;
using System.IO;
using System.Text;

namespace homegrown.text.template 
{
	/// <summary>
	/// Parses text templates.
	/// <remarks>
	/// The template format is quite simple: text is plain, and variables are 
	/// enclosed in {} characters. Examples:
	/// </remarks>
	/// <example>
	/// This is plain text,
	/// and this is a {VARIABLE}.
	/// It may contain other {AnotherVariable}s.
	/// </example>
	/// </summary>
	public class TemplateParser
	{
		/// <summary>
		/// Braces cannot be escaped, so a literal '{' always starts a variable.
		/// </summary>
		private enum ParseState
		{
			/// <summary>
			/// Outside any kind of {} tags.
			/// </summary>
			InsideText = 0,
			/// <summary>
			/// Inside a {} tag, so this is a variable.
			/// </summary>
			InsideVariable = 1
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TemplateParser"/> class.
		/// </summary>
		public TemplateParser()
		{
		}

		/// <summary>
		/// Parses the template on a string.
		/// </summary>
		/// <param name="template">Template.</param>
		/// <returns>Parsed template.</returns>
		public Template Parse(string template)
		{
			using(TextReader r = new StringReader(template))
				return Parse(r);
		}

		/// <summary>
		/// Parses the template from a <see cref="TextReader"/>.
		/// </summary>
		/// <param name="r">Text reader.</param>
		/// <returns>Parsed template.</returns>
		public Template Parse(TextReader r)
		{
			Template result = new Template();
			ParseState state = ParseState.InsideText;
			StringBuilder buf = new StringBuilder();

			int readResult;
			// A '{' inside a variable is kept as part of its name. A '}' in text is written as
			// text.
			while((readResult = r.Read()) != -1)
			{
				char ch = (char)readResult;
				switch(state)
				{
					case ParseState.InsideText:
						if(ch == '{')
						{
							state = ParseState.InsideVariable;
							if(buf.Length > 0)
							{
								Template.TextElement elem = new Template.TextElement(buf.ToString());
								result.Elements.Add(elem);
								buf = new StringBuilder();
							}
						}
						else
						{
							buf.Append(ch);
						}
						break;

					case ParseState.InsideVariable:
						if(ch == '}')
						{
							state = ParseState.InsideText;
							// "{}" throws. A variable that is still open at the end throws below.
							if(buf.Length < 1)
								throw new Exception("Parse error, empty variable declaration");

							Template.VariableElement elem = new Template.VariableElement(buf.ToString());
							result.Elements.Add(elem);
							buf = new StringBuilder();
						}
						else
						{
							buf.Append(ch);
						}
						break;
				}
			}

			switch(state)
			{
				case ParseState.InsideText:
					if(buf.Length > 0)
					{
						Template.TextElement elem = new Template.TextElement(buf.ToString());
						result.Elements.Add(elem);
						buf = new StringBuilder();
					}
					break;

				case ParseState.InsideVariable:
					// parse error
					throw new Exception("Parse error");
			}

			return result;
		}
	}
}
