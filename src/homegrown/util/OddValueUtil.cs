#region Using Directives
using System;
#endregion


namespace homegrown.util
{
	/// <summary>
	/// Valores que pueden representar una cota.
	/// </summary>
	public enum OddValueRepresentation
	{
		/// <summary>
		/// Notación decimal.
		/// </summary>
		/// <example>1.909</example>
		Decimal,
		/// <summary>
		/// Notación fraccionaria.
		/// </summary>
		/// <example>20/11</example>
		Fractional,
		/// <summary>
		/// Notación americana.
		/// </summary>
		/// <example>+80</example>
		MoneyLine
	}

	/// <summary>
	/// Utilidades para la representación de cotas.
	/// </summary>
	public class OddValueUtil
	{
		/// <summary>
		/// Presenta una cota expresada en la notación indicada.
		/// </summary>
		/// <param name="oddValue">Cota.</param>
		/// <param name="oddRepresentation">Notación a utilizar.</param>
		/// <returns>Cota representada.</returns>
		public static string FormatOdd(double oddValue, OddValueRepresentation oddRepresentation, System.IFormatProvider formatProvider)
		{
			// Unrecognised enum values fall through to the decimal format, so a cast integer
			// outside the enum still yields a result rather than throwing.
			switch (oddRepresentation)
			{
				case OddValueRepresentation.Fractional:
					return FormatFractional(oddValue, formatProvider);
				case OddValueRepresentation.MoneyLine:
					return FormatMoneyLine(oddValue, formatProvider);
				case OddValueRepresentation.Decimal:
				default:
					return FormatDecimal(oddValue, formatProvider);
			}
		}
		/// <summary>
		/// Presenta una cota expresada en la notación indicada.
		/// </summary>
		/// <param name="oddValue">Cota.</param>
		/// <param name="oddRepresentation">Notación a utilizar.</param>
		/// <returns>Cota representada.</returns>
		public static string FormatOdd(decimal oddValue, OddValueRepresentation oddRepresentation, System.IFormatProvider formatProvider)
		{
			// This mirrors the double overload. Keep both switches in step when adding a notation.
			switch (oddRepresentation)
			{
				case OddValueRepresentation.Fractional:
					return FormatFractional(oddValue, formatProvider);
				case OddValueRepresentation.MoneyLine:
					return FormatMoneyLine(oddValue, formatProvider);
				case OddValueRepresentation.Decimal:
				default:
					return FormatDecimal(oddValue, formatProvider);
			}
		}


		/// <summary>
		/// Presenta una cota expresada en notación decimal.
		/// </summary>
		/// <param name="oddValue">Cota.</param>
		/// <returns>Cota representada.</returns>
		public static string FormatDecimal(double oddValue, System.IFormatProvider formatProvider)
		{
			// "N2" always gives two decimals, and group and decimal separators come from
			// formatProvider. For example, 1.909 becomes "1.91" under an invariant culture.
			return oddValue.ToString("N2", formatProvider);
		}
		/// <summary>
		/// Presenta una cota expresada en notación decimal.
		/// </summary>
		/// <param name="oddValue">Cota.</param>
		/// <returns>Cota representada.</returns>
		public static string FormatDecimal(decimal oddValue, System.IFormatProvider formatProvider)
		{
			return oddValue.ToString("N2", formatProvider);
		}

		/// <summary>
		/// Presenta una cota expresada en notación fraccionaria.
		/// </summary>
		/// <param name="oddValue">Cota.</param>
		/// <returns>Cota representada.</returns>
		public static string FormatFractional(double oddValue, System.IFormatProvider formatProvider)
		{
			// The fraction is the profit per unit staked, so the stake is removed before the
			// conversion. For example, 2.75 gives 7/4.
			Fraction frac = Fraction.GetFraction(oddValue);
			return string.Format(formatProvider, "{0}/{1}", frac.Numerator, frac.Denominator);
		}
		/// <summary>
		/// Presenta una cota expresada en notación fraccionaria.
		/// </summary>
		/// <param name="oddValue">Cota.</param>
		/// <returns>Cota representada.</returns>
		public static string FormatFractional(decimal oddValue, System.IFormatProvider formatProvider)
		{
			Fraction frac = Fraction.GetFraction(oddValue);
			return string.Format(formatProvider, "{0}/{1}", frac.Numerator, frac.Denominator);
		}

		/// <summary>
		/// Presenta una cota expresada en notación fraccionaria.
		/// </summary>
		/// <param name="oddValue">Cota.</param>
		/// <param name="format">Formato especificado.</param>
		/// <returns>Cota representada.</returns>
		public static string FormatFractional(double oddValue, System.IFormatProvider formatProvider, string format)
		{
			Fraction frac = Fraction.GetFraction(oddValue);
			// The numerator is passed as argument {0} and the denominator as {1}. A custom format
			// must use those indexes.
			return string.Format(formatProvider, format, frac.Numerator, frac.Denominator);
		}
		/// <summary>
		/// Presenta una cota expresada en notación fraccionaria.
		/// </summary>
		/// <param name="oddValue">Cota.</param>
		/// <param name="format">Formato especificado.</param>
		/// <returns>Cota representada.</returns>
		public static string FormatFractional(decimal oddValue, System.IFormatProvider formatProvider, string format)
		{
			Fraction frac = Fraction.GetFraction(oddValue);
			return string.Format(formatProvider, format, frac.Numerator, frac.Denominator);
		}

		/// <summary>
		/// Presenta una cota americana.
		/// </summary>
		/// <param name="oddValue">Cota.</param>
		/// <returns>Cota representada.</returns>
		public static string FormatMoneyLine(double oddValue, System.IFormatProvider formatProvider)
		{
			// The sign depends on whether the profit is at least one unit. Decimal 2.80 gives
			// balance 1.80 and "+180". Decimal 1.50 gives balance 0.50, 100 / 0.50 = 200, and
			// "-200".
			int rate;
			// A value of exactly 2.0 gives balance 1 and takes the positive branch, so it prints
			// "+100".
			double balance = oddValue - 1;
			if (balance >= 1)
			{
				double value = balance * 100;
				rate = (int)System.Math.Round(value, 0);
				return string.Format(formatProvider, "+{0}", rate);
			}
			else
			{
				// Any balance below 1 lands here, including zero and negatives. Division by a zero
				// double gives infinity rather than throwing, and the int cast of that is not
				// range-checked.
				double value = 100 / balance;
				rate = (int)System.Math.Round(value, 0);
				return string.Format(formatProvider, "-{0}", rate);
			}
		}
		/// <summary>
		/// Presenta una cota americana.
		/// </summary>
		/// <param name="oddValue">Cota.</param>
		/// <returns>Cota representada.</returns>
		public static string FormatMoneyLine(decimal oddValue, System.IFormatProvider formatProvider)
		{
			// Converting to double first means decimal input shares the rounding of the double
			// path.
			return FormatMoneyLine(Convert.ToDouble(oddValue), formatProvider);
		}

		#region Fraction
		/// <summary>
		/// Representación de una cota fraccionaria.
		/// </summary>
		public struct Fraction
		{
			/// <summary>
			/// Numerador.
			/// </summary>
			public int Numerator;
			/// <summary>
			/// Denominador.
			/// </summary>
			public int Denominator;

			/// <summary>
			/// Crea una nueva cota fraccionaria.
			/// </summary>
			/// <param name="num">Numerador.</param>
			/// <param name="denom">Denominador.</param>
			public Fraction(int num, int denom)
			{
				Numerator = num;
				Denominator = denom;
			}


			/// <summary>
			/// Obtiene el numerador y el denominador de una cota.
			/// </summary>
			/// <param name="val">Cota.</param>
			/// <returns>Tupla numerador-denominador.</returns>
			[CLSCompliant(false)]
			public static Fraction GetFraction(double val)
			{
				// Odds are converted to profit over stake, so the fraction describes value minus
				// one.
				double remainder = val - 1;

				// Whole-number profits are returned over 1 without reduction. For example, 3.0
				// gives 2/1.
				if (remainder % 1 == 0)
					return new Fraction((int)remainder, 1);

				//El denominador será divisor de 100.
				double denom = 100;
				//El numerador es el el resultado de restarle 1 a la cota y multiplicar por el denominador.
				double num = System.Math.Round(remainder * 100, 0);

				//Valores por defecto utilizados en caso de error.
				double cociente_n = 1;
				double cociente_d = 1;

				//Se divide entre 100 hasta encontrar un cociente común exacto.
				for (int i = 100; i > 0; i--)
				{
					// The quotients are computed before the divisibility test, so they only matter
					// on the iteration that returns.
					cociente_n = num / i;
					cociente_d = denom / i;
					// Scanning from 100 downwards, the first i that divides both numbers is their
					// greatest common divisor up to 100. For 175/100 that is i = 25, which gives
					// 7/4.
					if (denom % i == 0 && num % i == 0)
						return new Fraction((int)cociente_n, (int)cociente_d);
				}

				// Because num is rounded to a whole number, i = 1 always divides both values and
				// the loop returns by then.
				return new Fraction(0, 0);
			}

			/// <summary>
			/// Obtiene el numerador y el denominador de una cota.
			/// </summary>
			/// <param name="val">Cota.</param>
			/// <returns>Tupla numerador-denominador.</returns>
			public static Fraction GetFraction(decimal val)
			{
				decimal remainder = val - 1;

				// This is the decimal twin of the double path. It is exact here, so values like
				// 1.1 do not pick up binary rounding before the scale by 100.
				if (remainder % 1 == 0)
					return new Fraction((int)remainder, 1);

				//El denominador será divisor de 100.
				decimal denom = 100;
				//El numerador es el el resultado de restarle 1 a la cota y multiplicar por el denominador.
				decimal num = System.Math.Round(remainder * 100, 0);

				//Valores por defecto utilizados en caso de error.
				decimal cociente_n = 1;
				decimal cociente_d = 1;

				//Se divide entre 100 hasta encontrar un cociente común exacto.
				for (int i = 100; i > 0; i--)
				{
					cociente_n = num / i;
					cociente_d = denom / i;
					// For example, 1.40 gives num 40, and i = 20 is the first common divisor,
					// which yields 2/1.
					if (denom % i == 0 && num % i == 0)
						return new Fraction((int)cociente_n, (int)cociente_d);
				}

				return new Fraction(0, 0);
			}
		}
		#endregion
	}
}
