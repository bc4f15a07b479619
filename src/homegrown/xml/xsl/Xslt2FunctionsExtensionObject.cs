/*
 * Provides max and min over node sets, plus two URI encoders, as XSLT extension functions.
 * GetValList turns each node's text into a tagged Val: an Int when the text is all digits and fits
 * an int, otherwise a Float when it parses as an invariant number, otherwise a String.
 * AggregateValList folds that list through a max or min aggregate. The aggregate starts from the
 * first value and replaces it whenever a later one compares strictly higher or lower, and the
 * winner is returned as a boxed int, double or string. Any exception makes max and min return
 * null.
 */
using homegrown.util;
using System;
using System.Collections;
using System.Globalization;
using System.Xml.XPath;

namespace homegrown.xml.xsl {
	public class Xslt2FunctionsExtensionObject {
		/// <summary>
		/// Step is fed every value in list order, and Final then returns the result.
		/// </summary>
		private interface IAggregateFunction {
			void Step( Val val );
			Val Final();
		}

		private enum ValType {
			Null,
			Int,
			Float,
			String,
		}

		/// <summary>
		/// Type says which of IntVal, FloatVal or StringVal holds the value; the other fields keep
		/// their defaults.
		/// </summary>
		private struct Val {
			public ValType Type;
			public int IntVal;
			public double FloatVal;
			public string StringVal;

			public static readonly Val Null = CreateNullVal();

			/// <summary>
			/// Values of the same type compare by their own field. Values of different types
			/// compare by their invariant string form, so Int 5 equals Float 5.0 (both print as
			/// "5") and also equals String "5".
			/// </summary>
			private bool equals( Val other ) {
				if( this.Type != other.Type )
					return this.GetStringValue() == other.GetStringValue();
				else
					switch( this.Type ) {
					case ValType.Null: return true;
					case ValType.Int: return this.IntVal == other.IntVal;
					case ValType.Float: return this.FloatVal == other.FloatVal;
					default: return this.StringVal == other.StringVal;
					}
			}

			public object ToObject() {
				switch( this.Type ) {
				case ValType.Null: return null;
				case ValType.Int: return this.IntVal;
				case ValType.Float: return this.FloatVal;
				default: return this.StringVal;
				}
			}

			/// <summary>
			/// Numbers print with the invariant culture so comparisons do not depend on the thread
			/// culture; Null prints as a null string.
			/// </summary>
			public string GetStringValue() {
				switch( this.Type ) {
				case ValType.Null: return null;
				case ValType.Int: return this.IntVal.ToString( CultureInfo.InvariantCulture );
				case ValType.Float: return this.FloatVal.ToString( CultureInfo.InvariantCulture );
				default: return this.StringVal;
				}
			}

			public static Val CreateIntVal( int val ) {
				Val value = new Val();

				value.Type = ValType.Int;
				value.IntVal = val;

				return value;
			}

			public static Val CreateFloatVal( double val ) {
				Val value = new Val();

				value.Type = ValType.Float;
				value.FloatVal = val;

				return value;
			}

			public static Val CreateStringVal( string val ) {
				Val value = new Val();

				value.Type = ValType.String;
				value.StringVal = val;

				return value;
			}

			public static Val CreateNullVal() {
				Val value = new Val();

				value.Type = ValType.Null;

				return value;
			}

			public static bool operator ==( Val a, Val b ) {
				return a.equals( b );
			}

			public static bool operator !=( Val a, Val b ) {
				return !a.equals( b );
			}

			public static bool operator >( Val a, Val b ) {
				// An Int and a Float are ordered as numbers; other mixed types are ordered as text.
				if( a.Type != b.Type )
					return compareMixed( a, b ) > 0;
				else
					switch( a.Type ) {
					// Two Nulls are never greater than one another.
					case ValType.Null:
						return false;
					case ValType.Int:
						return a.IntVal > b.IntVal;
					case ValType.Float:
						return a.FloatVal > b.FloatVal;
					default:
						return safeStringCompare( a.StringVal, b.StringVal ) > 0;
					}
			}

			/// <summary>
			/// Called only when the types differ. If both sides are numeric, the Int is widened to
			/// double, so Int 3 against Float 2.5 compares 3.0 with 2.5 and returns 1. If either
			/// side is Null or String, both are compared as strings using the current culture.
			/// </summary>
			private static int compareMixed( Val a, Val b ) {
				if( a.Type != ValType.Null && a.Type != ValType.String && b.Type != ValType.Null && b.Type != ValType.String )
					return ( a.Type == ValType.Int ? a.IntVal : a.FloatVal ).CompareTo( b.Type == ValType.Int ? b.IntVal : b.FloatVal );
				else
					return safeStringCompare( a.GetStringValue(), b.GetStringValue() );
			}

			/// <summary>
			/// A null first argument always returns -1, even when both are null; otherwise a null
			/// second argument returns 1, so Null orders below any text.
			/// </summary>
			private static int safeStringCompare( string a, string b ) {
				if( a == null )
					return -1;
				else
					if( b == null )
						return 1;
					else
						return a.CompareTo( b );
			}

			/// <summary>
			/// Mirrors operator &gt; with the sign reversed; two Nulls are never less than one
			/// another.
			/// </summary>
			public static bool operator <( Val a, Val b ) {
				if( a.Type != b.Type )
					return compareMixed( a, b ) < 0;
				else
					switch( a.Type ) {
					case ValType.Null:
						return false;
					case ValType.Int:
						return a.IntVal < b.IntVal;
					case ValType.Float:
						return a.FloatVal < b.FloatVal;
					default:
						return safeStringCompare( a.StringVal, b.StringVal ) < 0;
					}
			}
		}

		private class ValComparer : IComparer {
			public int Compare( object x, object y ) {
				Val X = (Val)x;
				Val Y = (Val)y;

				if( X.Type != Y.Type )
					return X.GetStringValue().CompareTo( Y.GetStringValue() );
				else
					switch( X.Type ) {
					case ValType.Null:
						return 0;
					case ValType.Int:
						return X.IntVal.CompareTo( Y.IntVal );
					case ValType.Float:
						return X.FloatVal.CompareTo( Y.FloatVal );
					default:
						return X.StringVal.CompareTo( Y.StringVal );
					}
			}
		}

		/// <summary>
		/// Ties keep the earlier value because only a strictly greater value replaces it. For
		/// example, 4, 9.5, 9 keeps 4, then takes Float 9.5 as a number, then keeps 9.5, which
		/// comes out boxed as a double.
		/// </summary>
		private class MaxAggregateFunction : IAggregateFunction {
			private Val last = Val.Null;
			/// <summary>
			/// Makes the first value the starting point without comparing it against the Null
			/// placeholder; with no steps at all, Final returns Null.
			/// </summary>
			private bool first = true;

			public void Step( Val val ) {
				if( first ) {
					this.last = val;
					this.first = false;

					return;
				}

				if( val > last )
					last = val;
			}

			public Val Final() {
				return this.last;
			}
		}

		/// <summary>
		/// Works like the max aggregate but replaces only on a strictly lower value, so among equal
		/// values the earliest wins.
		/// </summary>
		private class MinAggregateFunction : IAggregateFunction {
			private Val last = Val.Null;
			private bool first = true;

			public void Step( Val val ) {
				if( first ) {
					this.last = val;
					this.first = false;

					return;
				}

				if( val < last )
					last = val;
			}

			public Val Final() {
				return this.last;
			}
		}

		/// <summary>
		/// Examples: "42" becomes an Int, "-5" and "2.5" become Floats, and "abc" becomes a String.
		/// Empty text passes the digit check, fails both parses, and becomes the String "".
		/// </summary>
		private ArrayList GetValList( XPathNodeIterator nodes ) {
			ArrayList valList = new ArrayList();

			while( nodes.MoveNext() ) {
				XPathNavigator node = nodes.Current;

				string value = node.Value;

				int intValue;

				// Digits only, so "-5" and "1e3" fall through to the float parse, as does a digit
				// string too large for int.
				if( TryParse( value, out intValue ) )
					valList.Add( Val.CreateIntVal( intValue ) );
				else {
					double floatValue;

					// The Float style accepts a sign, a decimal point, an exponent and surrounding
					// white space, but no group separators, so "1,000" becomes a String.
					if( double.TryParse( value, NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue ) )
						valList.Add( Val.CreateFloatVal( floatValue ) );
					else
						valList.Add( Val.CreateStringVal( node.Value ) );
				}
			}

			return valList;
		}

		/// <summary>
		/// Values are fed in node order, which is what decides ties between equal values.
		/// </summary>
		private Val AggregateValList( ArrayList valList, IAggregateFunction aggr ) {
			foreach( Val val in valList )
				aggr.Step( val );

			return aggr.Final();
		}

		/// <summary>
		/// An empty node set gives null, because Final returns Val.Null and ToObject maps it to
		/// null.
		/// </summary>
		public object max( XPathNodeIterator nodes ) {
			try {
				return AggregateValList( GetValList( nodes ), new MaxAggregateFunction() ).ToObject();
			}
			catch( Exception ) {
				return null;
			}
		}

		/// <summary>
		/// Same flow as max, using the min aggregate.
		/// </summary>
		public object min( XPathNodeIterator nodes ) {
			try {
				return AggregateValList( GetValList( nodes ), new MinAggregateFunction() ).ToObject();
			}
			catch( Exception ) {
				return null;
			}
		}

		/// <summary>
		/// UrlEncode encodes spaces as "+" and escapes reserved characters, so the value fits in
		/// one part of a URI.
		/// </summary>
		public string encodeURIComponent( string val ) {
			return System.Web.HttpUtility.UrlEncode(val);
		}

		/// <summary>
		/// UrlPathEncode encodes spaces as %20 and leaves reserved characters as they are, so a
		/// whole URI keeps its structure.
		/// </summary>
		public string encodeURI( string val ) {
			return System.Web.HttpUtility.UrlPathEncode(val);
		}

		/// <summary>
		/// Non-digits are rejected first, so signs, spaces and points never reach int.TryParse.
		/// With NumberStyles.None the parse then fails on overflow, as with "3000000000", and on
		/// empty input. char.IsDigit also admits non-ASCII decimal digits, which int.TryParse then
		/// rejects.
		/// </summary>
		private static bool TryParse( string v, out int res ) {
			res = 0;

			foreach( char c in v )
				if( !char.IsDigit( c ) )
					return false;

			return int.TryParse( v, NumberStyles.None, CultureInfo.InvariantCulture, out res );
		}
	}
}
