using System;
using System.Text;
using System.Xml;

namespace homegrown.text
{
	/// <summary>
	/// Exception thrown while converting string.
	/// </summary>
	public class StringConverterException : Exception 
	{
		/// <summary>
		/// Initializes a new instance of <see cref="StringConverterException"/>.
		/// </summary>
		/// <param name="msg">Exception message.</param>
		public StringConverterException(string msg) : base(msg) 
		{
		}

		/// <summary>
		/// Initializes a new instance of <see cref="StringConverterException"/>.
		/// </summary>
		/// <param name="msg">Exception message.</param>
		/// <param name="e">Internal exception.</param>
		public StringConverterException(string msg, Exception e) : base(msg, e) 
		{
		}
	}

	/// <summary>
	/// Convert values to strings and back.
	/// </summary>
	public class StringConverter
	{
		/// <summary>
		/// A public mutable static; nothing shown in this file reads it.
		/// </summary>
		public static char GlobalComma = '.';

        /// <summary>
        /// Zero and negative values give an empty string because the loop only runs while v &gt; 0.
        /// Example: 6 gives "110".
        /// </summary>
        public static string GetBin(long v)
        {
            StringBuilder sb = new StringBuilder();
            for (; v > 0; v = v >> 1)
                sb.Insert(0, (v & 1) == 1 ? '1' : '0');
            return sb.ToString();
        }

        /// <summary>
        /// Pads or trims s to exactly len characters. Example: "abcde" trimmed to 3 with Center
        /// drops 2/2 = 1 character from the left, giving "bcd". An unlisted format value returns
        /// null.
        /// </summary>
        public static string AlignString(string s, int len, AlignStringFormat f)
        {
            if (s.Length == len)
                return s;
            else if (s.Length > len)
            {
                int more = s.Length - len;
                switch (f)
                {
                    case AlignStringFormat.Left: return s.Substring(0, len);
                    case AlignStringFormat.Center:
                        {
                            int start = more / 2;
                            return s.Substring(start, len);
                        }
                    case AlignStringFormat.Right: return s.Substring(more);
                }
            }
            else
            {
                int less = len - s.Length;
                switch (f)
                {
                    case AlignStringFormat.Left:
                        return s + new string(' ', less);
                    case AlignStringFormat.Center:
                        {
                            int left = less / 2;
                            // When the padding is odd, the extra space goes on the right: 3 spaces
                            // become 1 on the left and 2 on the right.
                            return new string(' ', left) + s + new string(' ', less - left);
                        }
                    case AlignStringFormat.Right:
                        return new string(' ', less) + s;
                }
            }
            return null;
        }


		/// <summary>
		/// Creates string value for <see cref="bool"/> value.
		/// </summary>
		/// <param name="v">Value.</param>
		/// <param name="text">Create string or number.</param>
		/// <returns>String representation of value.</returns>
		public static string FromBool(bool v, bool text)
		{
			if(text)
				return v.ToString();
			else
				return v ? "1" : "0";
		}

		/// <summary>
		/// Create string number value for <see cref="bool"/> value.
		/// </summary>
		/// <param name="v">Value.</param>
		/// <returns>String representation of value.</returns>
		public static string FromBool(bool v)
		{
			return FromBool(v, false);
		}


		/// <summary>
		/// Create string value for <see cref="Enum"/> value.
		/// </summary>
		/// <param name="v">Value.</param>
		/// <param name="text">Create string or number.</param>
		/// <param name="flags">Is value a flags enumeration.</param>
		/// <param name="cut">If text is enabled, indicates whether to return an empty string.</param>
		/// <returns>String representation of value.</returns>
		/// <exception cref="StringConverterException">If cannot convert.</exception>
		public static string FromEnum(object v, bool text, bool flags, bool cut)
		{
			// With text set, cut returns an empty string no matter what the value is. The numeric
			// path casts to int, so an enum with another underlying type fails the unboxing.
			if(text)
				return cut ? "" : (flags ? Enum.Format(v.GetType(), v, "F") : v.ToString());
			else 
				return FromInt((int)v);
		}

		/// <summary>
		/// Create string value for <see cref="Enum"/> value.
		/// </summary>
		/// <param name="v">Value.</param>
		/// <param name="text">Create string or number.</param>
		/// <param name="flags">Is value a flags enumeration.</param>
		/// <returns>String representation of value.</returns>
		/// <exception cref="StringConverterException">If cannot convert.</exception>
		public static string FromEnum(Enum v, bool text, bool flags)
		{
			return FromEnum(v, text, flags, false);
		}
		/// <summary>
		/// Create string number value for <see cref="Enum"/> value.
		/// </summary>
		/// <param name="v">Value.</param>
		/// <param name="flags">Is value a flags enumeration.</param>
		/// <returns>String representation of value.</returns>
		/// <exception cref="StringConverterException">If cannot convert.</exception>
		public static string FromEnum(Enum v, bool flags)
		{
			return FromEnum(v, false, flags, false);
		}
		/// <summary>
		/// Create string number value for <see cref="Enum"/> value.
		/// </summary>
		/// <param name="v"><see cref="Enum"/> value.</param>
		/// <returns>String representation of value.</returns>
		/// <exception cref="StringConverterException">If cannot convert.</exception>
		public static string FromEnum(Enum v)
		{
			return FromEnum(v, false, false, false);
		}


		/// <summary>
		/// Create string value for <see cref="Int32"/>.
		/// </summary>
		/// <param name="v">Value.</param>
		/// <param name="digits">Minimum string length. Creates a string padded with zeros.</param>
		/// <returns>String representation of value.</returns>
		/// <exception cref="StringConverterException">If cannot convert.</exception>
		public static string FromInt(object v, int digits)
		{
			try
			{
				StringBuilder sb = new StringBuilder();
				string value = v.ToString();
				// Left-pads with zeros to at least digits characters, so 42 with 5 digits gives
				// "00042". The zeros go before any minus sign, so -4 with 3 digits gives "0-4".
				while(sb.Length < digits - value.Length)
				{
					sb.Append("0");
				}
				sb.Append(value);
				return sb.ToString();
			}
			catch(Exception e)
			{
				throw new StringConverterException("Error while converting " + v, e);
			}
		}

        public static string FromInt(object v)
		{
			return FromInt(v, 0);
		}

		
		/// <summary>
		/// Get comma in double or single.
		/// </summary>
		/// <returns>Comma character.</returns>
		public static char GetComma()
		{
			// Formats 1.1 in the current culture and takes the second character as the decimal
			// separator, such as '.' or ','.
			float v = 1.1F;
			string s = v.ToString();

			char[] ca = s.ToCharArray();
			return ca[1];			
		}

		/// <summary>
		/// Find comma in string. Comma is the first inappropriate character starting from the end of a string.
		/// </summary>
		/// <returns>Comma character or '\0' if not found.</returns>
		public static char FindCommaInString(string s)
		{
			// Scans from the end past digits, signs and exponent letters. The first other
			// character found is taken as the decimal symbol, so "1,5" gives ','. "1.000,5" also
			// gives ',' because only the last run is skipped.
			char[] caa = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '+', '-', 'E', 'e' };
			int n;
			for( n = s.Length - 1; n >= 0 && s.IndexOfAny( caa, n ,1) > -1; n-- );
			if ( n < 0 ) 
				return '\0';

			string t = s.Substring(n, 1);
			if (t.IndexOfAny(caa) > -1) 
				return '\0';
			return t.ToCharArray()[0];
		}

		/// <summary>
		/// Get appropriate string value for <see cref="Single"/>.
		/// </summary>
		/// <param name="v">Value.</param>
		/// <param name="digits">Indicates the number of decimal digits in string.</param>
		/// <param name="comma">The character to use as the decimal symbol.</param>
		/// <returns>String representation of value.</returns>
		/// <exception cref="StringConverterException">If cannot convert.</exception>
		public static string FromSingle(float v, int digits, char comma)
		{
			try
			{
				string s = null;
				if(digits > 0) // if specific position digits has to be
				{
					StringBuilder sb = new StringBuilder();
					sb.Append("0.");
					for(int i=0; i<digits; i++)
					{
						sb.Append("0");
					}
					// A pattern like "0.00" rounds to exactly digits decimals, so 2 digits gives
					// 3.14159 as "3.14".
					s = v.ToString(sb.ToString());
				}
				else
				{
					s = v.ToString();
				}

				if(comma != '\0')
				{
					// Swaps the culture's decimal separator for the requested one. Grouping
					// characters are not produced by these formats.
					s = s.Replace(GetComma(), comma);
				}
			
				return s;
			}
			catch(Exception e)
			{
				throw new StringConverterException("Error while converting " + v, e);
			}
		}
		/// <summary>
		/// Get appropriate string value for <see cref="Single"/>.
		/// </summary>
		/// <param name="v">Value.</param>
		/// <param name="digits">Indicates the number of decimal digits in string.</param>
		/// <returns>String representation of value.</returns>
		/// <exception cref="StringConverterException">If cannot convert.</exception>
		public static string FromSingle(float v, int digits)
		{
			return FromSingle(v, digits, '\0');
		}
		/// <summary>
		/// Get appropriate string value for <see cref="Single"/>.
		/// </summary>
		/// <param name="v">Value.</param>
		/// <param name="comma">The character to use as the decimal symbol.</param>
		/// <returns>String representation of value.</returns>
		/// <exception cref="StringConverterException">If cannot convert.</exception>
		public static string FromSingle(float v, char comma)
		{
			return FromSingle(v, 0, comma);
		}
		/// <summary>
		/// Get appropriate string value for <see cref="Single"/>.
		/// </summary>
		/// <param name="v">Value.</param>
		/// <returns>String representation of value.</returns>
		/// <exception cref="StringConverterException">If cannot convert.</exception>
		public static string FromSingle(float v)
		{
			return FromSingle(v, 0);
		}

		/// <summary>
		/// Get appropriate string value for <see cref="Double"/>.
		/// </summary>
		/// <param name="v">Value.</param>
		/// <param name="digits">Indicates the number of decimal digits in string.</param>
		/// <param name="comma">The character to use as the decimal symbol.</param>
		/// <returns>String representation of value.</returns>
		/// <exception cref="StringConverterException">If cannot convert.</exception>
		public static string FromDouble(double v, int digits, char comma)
		{
			try
			{
				string s = null;
				if(digits > 0) // if specific position digits has to be
				{
					StringBuilder sb = new StringBuilder();
					sb.Append("0.");
					for(int i=0; i<digits; i++)
					{
						sb.Append("0");
					}
					s = v.ToString(sb.ToString());
				}
				else
				{
					s = v.ToString();
				}

				if(comma != '\0')
				{
					s = s.Replace(GetComma(), comma);
				}
				return s;
			}
			catch(Exception e)
			{
				throw new StringConverterException("Error while converting " + v, e);
			}
		}
		/// <summary>
		/// Get appropriate string value for <see cref="Double"/>.
		/// </summary>
		/// <param name="v">Value.</param>
		/// <param name="digits">Indicates the number of decimal digits in string.</param>
		/// <returns>String representation of value.</returns>
		/// <exception cref="StringConverterException">If cannot convert.</exception>
		public static string FromDouble(double v, int digits)
		{
			return FromDouble(v, digits, '\0');
		}
		/// <summary>
		/// Get appropriate string value for <see cref="Double"/>.
		/// </summary>
		/// <param name="v">Value.</param>
		/// <param name="comma">The character to use as the decimal symbol.</param>
		/// <returns>String representation of value.</returns>
		/// <exception cref="StringConverterException">If cannot convert.</exception>
		public static string FromDouble(double v, char comma)
		{
			return FromDouble(v, 0, comma);
		}
		/// <summary>
		/// Create default string value for <see cref="Double"/>.
		/// </summary>
		/// <param name="v">Value.</param>
		/// <returns>String representation of value.</returns>
		/// <exception cref="StringConverterException">If cannot convert.</exception>
		public static string FromDouble(double v)
		{
			return FromDouble(v, 0);
		}

		/// <summary>
		/// Create string value for <see cref="DateTime"/> value.
		/// </summary>
		/// <param name="v">Value.</param>
		/// <param name="format">Format for converting <see cref="DateTime"/> value to a string 
		/// use the same rules as <see cref="string.Format"/> and <see cref="DateFormat"/>.</param>
		/// <returns>String representation of value.</returns>
		/// <exception cref="StringConverterException">If cannot convert.</exception>
		public static string FromDateTime(DateTime v, string format)
		{
			try
			{
				// A null or empty format gives XmlConvert's round-trip form; any other format uses
				// the current culture.
				return (format != null && format != "") ? v.ToString(format) : XmlConvert.ToString(v);
			}
			catch(Exception e)
			{
				throw new StringConverterException("Error while converting " + v, e);
			}
		}
		/// <summary>
		/// Create string value for <see cref="TimeSpan"/> value.
		/// </summary>
		/// <param name="v">Value.</param>
		/// <param name="format">Format for converting <see cref="DateTime"/> value to a string 
		/// use the same rules as <see cref="string.Format"/> and <see cref="DateFormat"/>.</param>
		/// <returns>String representation of value.</returns>
		/// <exception cref="StringConverterException">If cannot convert.</exception>
		public static string FromTimeSpan(TimeSpan v, string format)
		{
			try
			{
				// Keeps only the time-of-day parts, so days are dropped: 1.02:00:00 formats as
				// 02:00. The date part is fixed at 1900-01-01.
				DateTime time = new DateTime(1900, 1, 1, v.Hours, v.Minutes, v.Seconds, v.Milliseconds);
				return FromDateTime(time, format);
			}
			catch(Exception e)
			{
				throw new StringConverterException("Error while converting TimeSpan: "  + v, e);
			}
		}
		/// <summary>
		/// Create default string value for <see cref="DateTime"/> value.
		/// </summary>
		/// <param name="v">Value.</param>
		/// <returns>String representation of value.</returns>
		/// <exception cref="StringConverterException">If cannot convert.</exception>
		public static string FromDateTime(DateTime v)
		{
			return FromDateTime(v, null);
		}

		/// <summary>
		/// Checks whether string is null or empty string.
		/// </summary>
		/// <param name="v">String to check.</param>
		/// <returns><see langword="true"/> if string is null or empty string; otherwise <see langword="false"/>.</returns>
		public static bool IsEmpty(string v)
		{
			return (v == null) || v.Equals("");
		}

		/// <summary>
		/// Create string value with direct cast.
		/// </summary>
		/// <param name="v">Value to convert.</param>
		/// <returns>String representation of value.</returns>
		/// <exception cref="StringConverterException">If cannot convert.</exception>
		public static string FromObject(object v)
		{
			// Dispatches on the exact runtime type name. Any other type, including Byte and
			// Decimal, falls through to ToString(). A null value throws NullReferenceException,
			// not StringConverterException.
			switch(v.GetType().FullName)
			{
				case "System.Boolean" :
					return StringConverter.FromBool((bool) v);
				case "System.Int16" :
				case "System.Int32" :
				case "System.Int64" :
					return StringConverter.FromInt(v);
				case "System.Single" :
					return StringConverter.FromSingle((Single) v);
				case "System.Double" :
					return StringConverter.FromDouble((Double) v);
				case "System.DateTime" :
					return StringConverter.FromDateTime((DateTime) v);
				case "System.String" :
					return (string) v;
				default :
					return v.ToString();
			}
		}

		/// <summary>
		/// Get bool value from string.
		/// </summary>
		/// <param name="v">Value.</param>
		/// <returns><see cref="bool"/> value.</returns>
		/// <exception cref="StringConverterException">If cannot convert.</exception>
		public static bool ToBool(string v)
		{
			try
			{
				// Tries numeric text first, so any nonzero integer is true. It then falls back to
				// "True" or "False" text, which is matched without regard to case.
				return (int.Parse(v) != 0);
			}
			catch
			{
				try
				{
					return bool.Parse(v);
				}
				catch (Exception e1)
				{
					throw new StringConverterException("Error while converting " + v, e1);
				}
			}
		}

		/// <summary>
		/// Get enumeration from string.
		/// </summary>
		/// <param name="v">Value.</param>
		/// <param name="t">Enumeration type.</param>
		/// <param name="cut">If <see langword="true"/>, the function will return <see langword="null"/>.</param>
		/// <returns>Enumeration value.</returns>
		/// <exception cref="StringConverterException">If cannot convert.</exception>
		public static Enum ToEnum(string v, Type t, bool cut)
		{
			try
			{
				// With cut set, returns null before parsing, so v and t are not checked.
				if(cut)
					return null;
				
				return (Enum) Enum.Parse(t, v, true);
			}
			catch(Exception e)
			{
				throw new StringConverterException("Error while converting " + v, e);
			}
		}
		/// <summary>
		/// Get enumeration from string.
		/// </summary>
		/// <param name="v">Value.</param>
		/// <param name="t">Enumeration type.</param>
		/// <returns>Enumeration value.</returns>
		/// <exception cref="StringConverterException">If cannot convert.</exception>
		public static Enum ToEnum(string v, Type t)
		{
			return ToEnum(v, t, false);
		}

		/// <summary>
		/// Get <see cref="Int16"/> value from string.
		/// </summary>
		/// <param name="v">Value.</param>
		/// <returns><see cref="Int16"/> value.</returns>
		/// <exception cref="StringConverterException">If cannot convert.</exception>
		public static short ToInt16(string v)
		{
			try 
			{
				// A null string gives -1 instead of throwing. ToInt32 and ToInt64 do the same.
				if(v == null)
					return -1;
				else 
					return short.Parse(v);
			}
			catch(Exception e)
			{
				throw new StringConverterException("Error while converting " + v, e);
			}
		}

		/// <summary>
		/// Get <see cref="int"/> value from string.
		/// </summary>
		/// <param name="v">Value.</param>
		/// <returns><see cref="int"/> value.</returns>
		/// <exception cref="StringConverterException">If cannot convert.</exception>
		public static int ToInt32(string v)
		{
			try
			{
				if(v == null)
					return -1;
				else 
					return int.Parse(v);
			}
			catch(Exception e)
			{
				throw new StringConverterException("Error while converting " + v, e);
			}
		}

		/// <summary>
		/// Get <see cref="Int64"/> value from string.
		/// </summary>
		/// <param name="v">Value.</param>
		/// <returns><see cref="Int64"/> value.</returns>
		/// <exception cref="StringConverterException">If cannot convert.</exception>
		public static long ToInt64(string v)
		{
			try
			{
				if(v == null)
					return -1;
				else
					return long.Parse(v);
			}
			catch(Exception e)
			{
				throw new StringConverterException("Error while converting " + v, e);
			}
		}
		/// <summary>
		/// Get <see cref="Single"/> value from string.
		/// </summary>
		/// <param name="v">Value.</param>
		/// <returns><see cref="Single"/> value.</returns>
		/// <exception cref="StringConverterException">If cannot convert.</exception>
		public static float ToSingle(string v)
		{
			try
			{
				char c = FindCommaInString(v);
				// Replaced only when a separator was found. Digits-only strings are parsed
				// unchanged.
				if(c > '\0')
				{
					v = v.Replace( c, StringConverter.GetComma());
				}
				return float.Parse(v);
			}
			catch(Exception e)
			{
				throw new StringConverterException("Error while converting " + v, e);
			}
		}
		/// <summary>
		/// Get <see cref="Double"/> value from string.
		/// </summary>
		/// <param name="v">Value.</param>
		/// <returns><see cref="Double"/> value.</returns>
		/// <exception cref="StringConverterException">If cannot convert.</exception>
		public static double ToDouble(string v)
		{
			try
			{
				// Unlike ToSingle this does not check for '\0', but Replace with a '\0' that is
				// not in the string leaves it unchanged.
				return double.Parse(v.Replace( FindCommaInString(v), StringConverter.GetComma()));
			}
			catch(Exception e)
			{
				throw new StringConverterException("Error while converting " + v, e);
			}
		}

		/// <summary>
		/// Extracts sub-string from <paramref name="v"/> at the position of the first run of
		/// <paramref name="mask"/> characters in <paramref name="format"/>.
		/// </summary>
		/// <remarks>
		/// Example: SubString("2005-11-20", "yyyy", 'y') = "2005";
		/// SubString("2005-11-20", "dd-MM", 'M') = "11";
		/// </remarks>
		/// <param name="format">Format: <i>mask</i>*[<i>separator</i><i>mask</i>*]
		/// for extracting numbers. Separators have to be kept at the same positions in both
		/// format and this string. Only <i>mask</i>s can differ (like in the example)!</param>
		/// <returns>String if success; otherwise an empty string.</returns>
		public static string MaskedSubString(string v, string format, char mask)
		{
			// Grows a run of mask characters until it no longer occurs in format. The match length
			// is the last run found, and the start is the first single mask character. Example:
			// "yyyy-MM" with 'y' gives start 0 and length 4.
			StringBuilder sb = new StringBuilder();
			sb.Append(mask);
			int startIndex = format.IndexOf(mask);
			int index = startIndex;
			while(index > -1)
			{
				sb.Append(mask);
				index = format.IndexOf(sb.ToString());
			}
			
			string m = sb.ToString(0, sb.Length - 1);
			if(startIndex > -1)
			{
				// v must line up with format position by position, or this extracts the wrong
				// characters or throws.
				return v.Substring(startIndex, m.Length);
			}
			else
			{
				return "";
			}
		}

		/// <summary>
		/// Get <see cref="DateTime"/> value from string.
		/// </summary>
		/// <param name="v">Value.</param>
		/// <param name="format">Format for converting string value to <see cref="DateTime"/> 
		/// use the same rules as <see cref="string.Format"/> and <see cref="DateFormat"/>.</param>
		/// <returns><see cref="DateTime"/> value.</returns>
		/// <exception cref="StringConverterException">If cannot convert.</exception>
		public static DateTime ToDateTime(string v, string format)
		{
			try
			{
				if(format != null)
				{
					// A date part missing from format gives "", and ToInt32("") throws. So year,
					// month and day must be in the format, or the call fails with
					// StringConverterException. Missing time parts are taken as zero.
					var year = ToInt32(MaskedSubString(v, format, 'y'));
					var month = ToInt32(MaskedSubString(v, format, 'M'));
					var day = ToInt32(MaskedSubString(v, format, 'd'));

					var hour = ToInt32OrZero(MaskedSubString(v, format, 'H'));
					var minute = ToInt32OrZero(MaskedSubString(v, format, 'm'));
					var second = ToInt32OrZero(MaskedSubString(v, format, 's'));
					var millisecond = ToInt32OrZero(MaskedSubString(v, format, 'f'));

					return new DateTime(year,month,day,hour,minute,second,millisecond);
				}
				else
				{
					return DateTime.Parse(v);
				}
			}
			catch(Exception e)
			{
				throw new StringConverterException("Error while converting " + v, e);
			}
		}

		private static int ToInt32OrZero(string v)
		{
			return v == "" ? 0 : ToInt32(v);
		}

		/// <summary>
		/// Get <see cref="TimeSpan"/> value from string.
		/// </summary>
		/// <param name="v">Value.</param>
		/// <returns><see cref="TimeSpan"/> value.</returns>
		/// <exception cref="StringConverterException">If cannot convert.</exception>
		public static TimeSpan ToTimeSpan(string v)
		{
			try
			{
				return TimeSpan.Parse(v);
			}
			catch(Exception e)
			{
				throw new StringConverterException("Error while converting TimeSpan: " + v, e);
			}
		}

		
		/// <summary>
		/// This method isn't supported.
		/// </summary>
		public static object ToObject(string v, Type t)
		{
			return null;
		}

		/// <summary>
		/// Get <see cref="DateTime"/> value from string.
		/// </summary>
		/// <param name="v">Value.</param>
		/// <returns><see cref="DateTime"/> value.</returns>
		/// <exception cref="StringConverterException">If cannot convert.</exception>
		public static DateTime ToDateTime(string v)
		{
			return ToDateTime(v, null);
		}
	}
}
