/*
 * Builds an RTF document in memory: Append escapes text and writes font, size and
 * foreground-colour control words into a body buffer, adding each new font name and colour to its
 * own table buffer on first use. The builder remembers the current font and colours, so a control
 * group is written only when name, size or foreground colour changes. ToString wraps the body in a
 * header, the font and colour tables, a paragraph prefix and a closing suffix. Clear empties the
 * body and the tables.
 */
using System;
using System.Text;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

namespace homegrown.text
{
	public class RtfBuilder
	{
		#region Constants
		private const string RTF_HEADER = @"{\rtf1\fbidis\ansi\ansicpg1255\deff0\deflang1037";
		private const string RTF_HEADER_CYR = @"{\rtf1\ansi\ansicpg1252\deff0\deflang1031";
		private const string RTF_PREFIX  = @"\viewkind4\uc1\pard\ltrpar";
		private const string RTF_SUFFIX  = "\\par\n}";
		#endregion

		#region Properties

		#region Current font
		private Font currentFont;
		#endregion
		#region Colors
		private Color currentForeColor = Color.Black;
		private Color currentBackColor = Color.White;
		#endregion
		#region Colors table
		/// <summary>
		/// Maps each Color to its colour table index. Equal colour values share one entry.
		/// </summary>
		private Hashtable colors = new Hashtable();
		#endregion
		#region Fonts table
		/// <summary>
		/// Maps a font name to its font table index, so fonts that differ only in size or style
		/// share one entry.
		/// </summary>
		private Hashtable fonts = new Hashtable();
		#endregion
		#region Rich text content
		private StringBuilder rtf = new StringBuilder();
		#endregion
		#region Font Table
		StringBuilder fontTable = new StringBuilder();
		#endregion
		#region Color Table
		StringBuilder colorTable = new StringBuilder();
		#endregion


		#endregion

		#region Implementation

		#region Initialize color and font table
		/// <summary>
		/// Returns the colour's table index and adds the colour on first use. Indices start at 1
		/// because ToString writes the colour table with a leading empty entry, which takes index
		/// 0. For example, adding black and then red gives 1 and 2, and black again returns 1.
		/// </summary>
		private int GetColor(Color c)
		{
			if(colors.ContainsKey(c))
				return (int)colors[c];

			int colorIndex = colors.Count + 1;
			colorTable.Append(@"\red").Append(c.R).Append(@"\green").Append(c.G).Append(@"\blue").Append(c.B).Append(";");
			colors.Add(c, colorIndex);
			return colorIndex;
		}

		/// <summary>
		/// Returns the font's table index and adds the font on first use. The first font gets 0,
		/// written as \f0. A null font returns 0 and adds nothing.
		/// </summary>
		private int GetFont(Font f)
		{
			if(f == null)
				return 0;

			if(fonts.ContainsKey(f.Name))
				return (int)fonts[f.Name];

			int fontIndex = fonts.Count;
			fontTable.Append(@"\f").Append(fontIndex).Append(@"\fnil\fcharset0").Append(f.Name).Append(";}");
			fonts.Add(f.Name, fontIndex);
			return fontIndex;
		}
		#endregion

		#region Set current text attributes
		#region Set foregournd color
		private void SetColor(Color color)
		{
			if(color != currentForeColor)
			{
				rtf.Append(@"\cf").Append(GetColor(color));
				currentForeColor = color;
			}
		}
		#endregion

		#region Set background color
		private void SetBackColor(Color color)
		{
			if(color != currentBackColor)
			{
				rtf.Append(@"\cb").Append(GetColor(color));
				currentBackColor = color;
			}
		}
		#endregion

		#region Set font
		private void SetStyle(Font font)
		{
			if(font == null)
				return;

			if(currentFont.Name != font.Name)
				rtf.Append(@"\f").Append(GetFont(font));

			if(currentFont.Size != font.Size)
				rtf.Append(@"\fs").Append( font.Size * 2);

			if(currentFont.Bold != font.Bold)
				rtf.Append(font.Bold ? @"\b" : @"\b0");

			if(currentFont.Italic != font.Italic)
				rtf.Append(font.Italic ? @"\i" : @"\i0");

			if(currentFont.Underline != font.Underline)
				rtf.Append(font.Underline ? @"\ul" : @"\ulnone");

			if(currentFont.Strikeout != font.Strikeout)
				rtf.Append(font.Strikeout ? @"\strike" : @"\strike0");

			currentFont = font;
		}
		#endregion
		#endregion

		#region Correcting string to rtf format
		/// <summary>
		/// Backslashes are escaped first so that the backslashes added for braces and \par are not
		/// doubled again. For example, a{b} followed by a newline becomes a\{b\}\par followed by a
		/// newline.
		/// </summary>
		private string FormatString(string value)
		{
			string temp = value
				.Replace("\\", "\\\\")
				.Replace("{", @"\{")
				.Replace("}", @"\}")
				.Replace("\n", "\\par\n");

			StringBuilder builder = new StringBuilder();
			for(int i=0;i<temp.Length;i++)
			{
				// Characters above 127 are written as \uN with the signed 16-bit value, followed
				// by one fallback character as \uc1 expects.
				if(temp[i] > 127)
					builder.Append("\\u").Append((short)temp[i]).Append('?');
				else
					builder.Append(temp[i]);
			}

			return builder.ToString();
		}
		#endregion

		#region Add new line
		private void AddNewLine()
		{
			rtf.Append("\\par\n");
		}
		#endregion

		#region Finalize tags
		private void EndTags()
		{
			rtf.Append(' ');
		}
		#endregion
		#endregion

		#region Public interface

		#region Properties
		#region Text capacity
		/// <summary>
		/// Applies to the body buffer only. Clear replaces that buffer, so a capacity set earlier
		/// does not carry over.
		/// </summary>
		public int Capacity
		{
			get
			{
				return rtf.Capacity;
			}
			set
			{
				rtf.Capacity = value;
			}
		}
		#endregion

		#region Maximum text capacity
		public int MaxCapacity
		{
			get
			{
				return rtf.MaxCapacity;
			}
		}
		#endregion
		#endregion

		#region Append Char
		/// <summary>
		/// Each shorter overload fills the missing arguments from the current colours and font and
		/// ends in the string Append.
		/// </summary>
		public void Append(char c, Color foreColor, Color backColor, Font font)
		{
			Append(new string(c, 1), foreColor, backColor, font);
		}

		public void Append(char c, Color foreColor, Font font)
		{
			Append(c, foreColor, currentBackColor, font);
		}

		public void Append(char c, Color foreColor)
		{
			Append(c, foreColor, currentFont);
		}

		public void Append(char c, Font font)
		{
			Append(c, currentForeColor , font);
		}

		public void Append(char c)
		{
			Append(c, currentFont );
		}
		#endregion

		#region Append Color
		/// <summary>
		/// Passes an empty string, so at most the control words are written.
		/// </summary>
		public void Append(Color foreColor, Color backColor, Font font)
		{
			Append( "", foreColor, backColor, font);
		}

		public void Append(Color foreColor, Font font)
		{
			Append(foreColor, currentBackColor, font);
		}

		public void Append(Color foreColor)
		{
			Append(foreColor, currentFont);
		}

		public void Append(Font font)
		{
			Append(currentForeColor, font);
		}
		#endregion

		#region Append string
		public void Append(string value, Color foreColor, Color backColor, Font font)
		{
			// A null font makes the call do nothing, including the text. If the constructor got a
			// null font, currentFont stays null, and every later call that falls back to the
			// current font also returns here.
			if (font == null)
				return;

			// A null currentFont, as at construction or after Clear, always forces the control
			// group. Otherwise the group is written only when the font name, size or foreground
			// colour differs.
			if (currentFont == null || !currentFont.Name.Equals(font.Name) || currentFont.Size != font.Size || currentForeColor != foreColor)
			{
				rtf.Append(@"\cf").Append(GetColor(foreColor));
				currentForeColor = foreColor;
				rtf.Append(@"\f").Append(GetFont(font));

                // The cast applies to Size before the doubling, so a fractional size is truncated
                // first: 8.25 gives \fs16 and 10 gives \fs20, because RTF sizes are in
                // half-points.
                rtf.Append(@"\fs").Append((int) font.Size * 2);
				// The space ends the \fs number, so text that begins with a digit is not read as
				// part of it. Without the space, \fs20 followed by 5 would read as \fs205.
				rtf.Append(" ");
			}

			currentFont = font;
			rtf.Append(FormatString(value));
		}

		public void Append(string value, Color foreColor, Font font)
		{
			Append(value, foreColor, currentBackColor, font);
		}

		public void Append(string value, Color foreColor)
		{
			Append(value, foreColor, currentFont);
		}

		public void Append(string value, Font font)
		{
			Append(value, currentForeColor, font);
		}

		public void Append(string value)
		{
			Append(value, currentFont);
		}
		#endregion

		#region Clear
		public void Clear()
		{
			// Also empties the colour and font tables, so indices start again from 1 and 0. The
			// current colours and font are kept and written again at the start of the text.
			rtf = new StringBuilder();
			colors.Clear();
			fonts.Clear();
			colorTable = new StringBuilder();
			fontTable = new StringBuilder();
			Font font = currentFont;
			currentFont = null;
			Append("", currentForeColor, font);
		}
		#endregion

		#region Create string output
		public override string ToString()
		{
			return this.ToString(false);
		}
		#endregion

		public string ToString(bool cyrillic)
		{
			StringBuilder builder = new StringBuilder();
            builder.Append(cyrillic ? RTF_HEADER_CYR : RTF_HEADER);
			builder.Append("{\\fonttbl{");
			builder.Append(fontTable.ToString());
			builder.Append("}\n{\\colortbl ;");
			builder.Append(colorTable.ToString());
			builder.Append("}\n");
			builder.Append(RTF_PREFIX);
			builder.Append(rtf.ToString());
			builder.Append(RTF_SUFFIX);

			return builder.ToString();
		}
	
		/// <summary>
		/// With excludeHeader set, the result has no header, no tables and no closing brace, and
		/// cyrillic is ignored. The \f and \cf indices in the body then refer to whatever tables
		/// the receiving document has.
		/// </summary>
		public string ToString(bool excludeHeader, bool cyrillic)
		{
			if(excludeHeader)
			{
				StringBuilder builder = new StringBuilder();
				builder.Append(RTF_PREFIX);
				builder.Append(rtf.ToString());
				builder.Append("\\par\n");

				return builder.ToString();
			}
			else
			{
				return ToString(cyrillic);
			}
		}	
		#endregion

		#region Constractors
		public RtfBuilder(Font font)
			: this( Color.Black, Color.White, font) { }
		
		public RtfBuilder( RichTextBox rtb ) 
			: this (rtb.ForeColor, rtb.BackColor, rtb.Font ) { }

		/// <summary>
		/// Registers the font and the foreground colour first, so they get font index 0 and colour
		/// index 1. The background colour is not registered; the given colours and font become
		/// the current ones.
		/// </summary>
		public RtfBuilder(Color foreColor, Color backColor, Font font)
		{
			GetFont( font );
			GetColor( foreColor );
			currentBackColor = backColor;
			// Because currentFont is still null, this always writes the opening group. For
			// example, a font of size 10 starts the body with \cf1\f0\fs20 and a space.
			Append( "", foreColor, backColor, font );
		}
		#endregion
	}
}
