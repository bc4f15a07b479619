/*
 * Exposes number and date formatting to XSLT. The culture comes from a delegate that is called on
 * every call, so one instance follows culture changes.
 */
using System;
using System.Globalization;
using System.Xml;

namespace homegrown.xml.xsl {
	public class GlobalizationExtensionObject {
		public const string DefaultNamespaceUri = "urn:bm5web-glob";

		public delegate CultureInfo CultureInfoDelegate();

		private CultureInfoDelegate cultureInfoDelegate;

		public GlobalizationExtensionObject(CultureInfoDelegate cultureInfoDelegate) {
			this.cultureInfoDelegate = cultureInfoDelegate;
		}

		public string formatNumber(double val) {
			NumberFormatInfo nfi = cultureInfoDelegate().NumberFormat;

			// N adds group separators and uses the culture's NumberDecimalDigits for the decimal
			// places.
			return val.ToString("N", nfi);
		}

		public string formatNumber(double val, string format) {
			NumberFormatInfo nfi = cultureInfoDelegate().NumberFormat;

			return val.ToString(format, nfi);
		}

		/// <summary>
		/// The input must be an XML Schema dateTime, or XmlConvert throws. The pattern g gives the
		/// culture's short date followed by its short time.
		/// </summary>
		public string formatDate(string xmlDateString) {
			DateTime date = XmlConvert.ToDateTime(xmlDateString);

			return date.ToString("g", cultureInfoDelegate().DateTimeFormat); 
		}

		/// <summary>
		/// A null delegate would throw at the first formatting call, not here in the constructor.
		/// </summary>
		public string formatDate(string xmlDateString, string format) {
			DateTime date = XmlConvert.ToDateTime(xmlDateString);

			return date.ToString(format, cultureInfoDelegate().DateTimeFormat); 
		}
	}
}
