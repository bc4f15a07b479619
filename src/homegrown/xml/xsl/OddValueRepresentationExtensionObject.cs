/*
 * Exposes odds formatting to XSLT using a representation and culture fixed at construction.
 * formatOdd hands the value, representation and culture to OddValueUtil. The fraction helpers
 * return the numerator or denominator of the fraction OddValueUtil.Fraction derives from a value.
 * formatOdd2 differs from formatOdd only for the fractional representation, where it passes
 * FormatFractional a pattern that puts the two parts in sup and sub HTML elements.
 */
using System.Globalization;

using homegrown.util;

namespace homegrown.xml.xsl {
	public class OddValueRepresentationExtensionObject {
		public const string DefaultNamespaceUri = "urn:bm5web-oddr";

		private OddValueRepresentation oddValueRepresentation;
		private CultureInfo cultureInfo;

		public OddValueRepresentationExtensionObject( OddValueRepresentation oddValueRepresentation, CultureInfo cultureInfo ) {
			this.oddValueRepresentation = oddValueRepresentation;
			this.cultureInfo = cultureInfo;
		}

		public string formatOdd( double oddValue ) {
			return OddValueUtil.FormatOdd( oddValue, oddValueRepresentation, cultureInfo );
		}

		/// <summary>
		/// Lets a stylesheet choose fraction markup only when the representation is Fractional.
		/// </summary>
		public bool shouldDisplayFraction() {
			return oddValueRepresentation == OddValueRepresentation.Fractional;
		}

		/// <summary>
		/// Each helper calls GetFraction on its own, so a stylesheet that needs both parts makes
		/// two calls.
		/// </summary>
		public int fractionNumerator( double oddValue ) {
			return OddValueUtil.Fraction.GetFraction( oddValue ).Numerator;
		}

		public int fractionDenomiator( double oddValue ) {
			return OddValueUtil.Fraction.GetFraction( oddValue ).Denominator;
		}

		// parche para fracciones
		public string formatOdd2( double oddValue ) {
			if( oddValueRepresentation == OddValueRepresentation.Fractional )
				return OddValueUtil.FormatFractional( oddValue, cultureInfo, @"<sup>{0}</sup>/<sub>{1}</sub>" );
			else
				return OddValueUtil.FormatOdd( oddValue, oddValueRepresentation, cultureInfo );
		}
	}
}
