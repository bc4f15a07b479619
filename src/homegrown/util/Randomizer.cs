#region Using directives
using System;
using System.Security.Cryptography;
#endregion

namespace homegrown.util
{
	/// <summary>
	/// Generador de números aleatorios.
	/// </summary>
	public abstract class Randomizer
	{
		/// <summary>
		/// Semilla para el generador de números aleatorios.
		/// </summary>
		/// <returns>Número aleatorio.</returns>
		private static int getRandomSeed()
		{
			// The four bytes come from the cryptographic provider, so every System.Random built
			// from this seed starts from an unpredictable state.
			return System.BitConverter.ToInt32(GetBytes(4), 0);
		}
		/// <summary>
		/// Obtiene un número aleatorio en [0..1).
		/// </summary>
		/// <returns>Número aleatorio.</returns>
		private static double getDouble()
		{
			// A fresh Random is seeded on every call. This keeps consecutive values independent of
			// one shared generator's sequence, at the cost of one provider read per value.
			return new System.Random(getRandomSeed()).NextDouble();
		}

		#region Booleans
		/// <summary>
		/// Obtiene un valor booleano aleatorio.
		/// </summary>
		/// <returns>Valor booleano.</returns>
		public static bool GetBool()
		{
			// Only the lowest bit of the byte is used to choose true or false.
			return (GetByte() & 1) == 1;
		}

		/// <summary>
		/// Obtiene una secuencia de valores booleanos aleatorios.
		/// </summary>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de valores booleanos.</returns>
		public static bool[] GetBools(int length)
		{
			// A zero length returns an empty array. A negative length makes the array allocation
			// throw.
			bool[] random = new bool[length];

			for (int i = 0; i < length; i++)
				random[i] = GetBool();

			return random;
		}
		#endregion

		#region Bytes
		/// <summary>
		/// Genera una secuencia de bytes aleatorios.
		/// </summary>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <param name="nonZero">Indicador de si los valores pueden ser nulos.</param>
		/// <returns>Secuencia de bytes.</returns>
		public static byte[] GetBytes(int length, bool nonZero)
		{
			// The whole buffer is filled in one provider call, unlike the ranged overloads, which
			// make one call per element.
			byte[] bytes = new byte[length];

			// With nonZero, every byte is drawn from 1 to 255. Without it, 0 is also possible.
			if (nonZero)
				rng.GetNonZeroBytes(bytes);
			else
				rng.GetBytes(bytes);

			return bytes;
		}
		/// <summary>
		/// Genera una secuencia de bytes aleatorios.
		/// </summary>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de bytes.</returns>
		public static byte[] GetBytes(int length)
		{
			return GetBytes(length, false);
		}

		/// <summary>
		/// Obtiene un byte aleatorio en [minValue..maxValue).
		/// </summary>
		/// <param name="minValue">Valor inferior.</param>
		/// <param name="maxValue">Valor superior.</param>
		/// <returns>Byte aleatorio.</returns>
		public static byte GetByte(byte minValue, byte maxValue)
		{
			// The range is delegated to Random.Next, whose upper bound is exclusive. For example,
			// (10, 20) yields 10 to 19. Random.Next throws if minValue is greater than maxValue.
			return (byte)GetInt32(minValue, maxValue);
		}
		/// <summary>
		/// Obtiene un byte aleatorio en [0..maxValue).
		/// </summary>
		/// <param name="maxValue">Valor superior.</param>
		/// <returns>Byte aleatorio.</returns>
		public static byte GetByte(byte maxValue)
		{
			return GetByte(byte.MinValue, maxValue);
		}
		/// <summary>
		/// Obtiene un byte aleatorio.
		/// </summary>
		/// <returns>Byte aleatorio.</returns>
		public static byte GetByte()
		{
			// Random.Next excludes the upper bound, so this returns 0 to 254.
			return GetByte(byte.MinValue, byte.MaxValue);
		}

		/// <summary>
		/// Obtiene una secuencia de bytes aleatorios.
		/// </summary>
		/// <param name="minValue">Valor inferior.</param>
		/// <param name="maxValue">Valor superior.</param>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de bytes.</returns>
		public static byte[] GetBytes(byte minValue, byte maxValue, int length)
		{
			byte[] random = new byte[length];

			for (int i = 0; i < length; i++)
				random[i] = GetByte(minValue, maxValue);

			return random;
		}
		/// <summary>
		/// Obtiene una secuencia de bytes aleatorios.
		/// </summary>
		/// <param name="maxValue">Valor superior.</param>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de bytes.</returns>
		public static byte[] GetBytes(byte maxValue, int length)
		{
			return GetBytes(byte.MinValue, maxValue, length);
		}
		#endregion

		#region SBytes
		/// <summary>
		/// Obtiene un shortByte aleatorio en [minValue..maxValue).
		/// </summary>
		/// <param name="minValue">Valor inferior.</param>
		/// <param name="maxValue">Valor superior.</param>
		/// <returns>ShortByte aleatorio.</returns>
		[CLSCompliant(false)]
		public static sbyte GetSByte(sbyte minValue, sbyte maxValue)
		{
			// Both bounds widen to int without loss, so the narrowing cast back always fits within
			// the sbyte range requested.
			return (sbyte)GetInt32(minValue, maxValue);
		}
		/// <summary>
		/// Obtiene un shortByte aleatorio en [sbyte.MinValue..maxValue).
		/// </summary>
		/// <param name="maxValue">Valor superior.</param>
		/// <returns>ShortByte aleatorio.</returns>
		[CLSCompliant(false)]
		public static sbyte GetSByte(sbyte maxValue)
		{
			return GetSByte(sbyte.MinValue, maxValue);
		}
		/// <summary>
		/// Obtiene un shortByte aleatorio.
		/// </summary>
		/// <returns>ShortByte aleatorio.</returns>
		[CLSCompliant(false)]
		public static sbyte GetSByte()
		{
			// The exclusive upper bound means the result runs from -128 to 126.
			return GetSByte(sbyte.MinValue, sbyte.MaxValue);
		}

		/// <summary>
		/// Obtiene una secuencia de shortBytes aleatorios.
		/// </summary>
		/// <param name="minValue">Valor inferior.</param>
		/// <param name="maxValue">Valor superior.</param>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de shortBytes.</returns>
		[CLSCompliant(false)]
		public static sbyte[] GetSBytes(sbyte minValue, sbyte maxValue, int length)
		{
			sbyte[] random = new sbyte[length];

			for (int i = 0; i < length; i++)
				random[i] = GetSByte(minValue, maxValue);

			return random;
		}
		/// <summary>
		/// Obtiene una secuencia de shortBytes aleatorios.
		/// </summary>
		/// <param name="maxValue">Valor superior.</param>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de shortBytes.</returns>
		[CLSCompliant(false)]
		public static sbyte[] GetSBytes(sbyte maxValue, int length)
		{
			return GetSBytes(sbyte.MinValue, maxValue, length);
		}
		/// <summary>
		/// Obtiene una secuencia de shortBytes aleatorios.
		/// </summary>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de shortBytes.</returns>
		[CLSCompliant(false)]
		public static sbyte[] GetSBytes(int length)
		{
			return GetSBytes(sbyte.MinValue, sbyte.MaxValue, length);
		}
		#endregion

		#region UInt16s
		/// <summary>
		/// Obtiene un ushort aleatorio en [minValue..maxValue).
		/// </summary>
		/// <param name="minValue">Valor inferior.</param>
		/// <param name="maxValue">Valor superior.</param>
		/// <returns>Ushort aleatorio.</returns>
		[CLSCompliant(false)]
		public static ushort GetUInt16(ushort minValue, ushort maxValue)
		{
			// Both bounds widen to int losslessly, and the result stays below maxValue, so the
			// cast to ushort cannot wrap.
			return (ushort)GetInt32(minValue, maxValue);
		}
		/// <summary>
		/// Obtiene un ushort aleatorio en [0..maxValue).
		/// </summary>
		/// <param name="maxValue">Valor superior.</param>
		/// <returns>Ushort aleatorio.</returns>
		[CLSCompliant(false)]
		public static ushort GetUInt16(ushort maxValue)
		{
			return GetUInt16(0, maxValue);
		}
		/// <summary>
		/// Obtiene un ushort aleatorio.
		/// </summary>
		/// <returns>Ushort aleatorio.</returns>
		[CLSCompliant(false)]
		public static ushort GetUInt16()
		{
			// Results run from 0 to 65534.
			return GetUInt16(0, ushort.MaxValue);
		}

		/// <summary>
		/// Obtiene una secuencia de ushorts aleatorios.
		/// </summary>
		/// <param name="minValue">Valor inferior.</param>
		/// <param name="maxValue">Valor superior.</param>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de ushorts.</returns>
		[CLSCompliant(false)]
		public static ushort[] GetUInt16s(ushort minValue, ushort maxValue, int length)
		{
			ushort[] random = new ushort[length];

			for (int i = 0; i < length; i++)
				random[i] = GetUInt16(minValue, maxValue);

			return random;
		}
		/// <summary>
		/// Obtiene una secuencia de ushorts aleatorios.
		/// </summary>
		/// <param name="maxValue">Valor superior.</param>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de ushorts.</returns>
		[CLSCompliant(false)]
		public static ushort[] GetUInt16s(ushort maxValue, int length)
		{
			return GetUInt16s(0, maxValue, length);
		}
		/// <summary>
		/// Obtiene una secuencia de ushorts aleatorios.
		/// </summary>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de ushorts.</returns>
		[CLSCompliant(false)]
		public static ushort[] GetUInt16s(int length)
		{
			return GetUInt16s(0, ushort.MaxValue, length);
		}
		#endregion

		#region UInt32s
		/// <summary>
		/// Obtiene un uint aleatorio en [minValue..maxValue).
		/// </summary>
		/// <param name="minValue">Valor inferior.</param>
		/// <param name="maxValue">Valor superior.</param>
		/// <returns>Uint aleatorio.</returns>
		[CLSCompliant(false)]
		public static uint GetUInt32(uint minValue, uint maxValue)
		{
			// A double in [0, 1) is scaled by the width of the range and shifted by minValue. For
			// example, with r = 0.5 and the range (100, 200), the result is 150. It is rounded
			// down, so the result stays below maxValue. The subtraction maxValue - minValue wraps
			// if minValue is greater than maxValue.
			return System.Convert.ToUInt32(System.Math.Floor(getDouble() * System.Convert.ToDouble(maxValue - minValue) + System.Convert.ToDouble(minValue)));
		}
		/// <summary>
		/// Obtiene un uint aleatorio en [0..maxValue).
		/// </summary>
		/// <param name="maxValue">Valor superior.</param>
		/// <returns>Uint aleatorio.</returns>
		[CLSCompliant(false)]
		public static uint GetUInt32(uint maxValue)
		{
			return GetUInt32(0, maxValue);
		}
		/// <summary>
		/// Obtiene un uint aleatorio.
		/// </summary>
		/// <returns>Uint aleatorio.</returns>
		[CLSCompliant(false)]
		public static uint GetUInt32()
		{
			// The full width is 4294967295, and a double represents it exactly.
			return GetUInt32(0, uint.MaxValue);
		}

		/// <summary>
		/// Obtiene una secuencia de uints aleatorios.
		/// </summary>
		/// <param name="minValue">Valor inferior.</param>
		/// <param name="maxValue">Valor superior.</param>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de uints.</returns>
		[CLSCompliant(false)]
		public static uint[] GetUInt32s(uint minValue, uint maxValue, int length)
		{
			uint[] random = new uint[length];

			for (int i = 0; i < length; i++)
				random[i] = GetUInt32(minValue, maxValue);

			return random;
		}
		/// <summary>
		/// Obtiene una secuencia de uints aleatorios.
		/// </summary>
		/// <param name="maxValue">Valor superior.</param>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de uints.</returns>
		[CLSCompliant(false)]
		public static uint[] GetUInt32s(uint maxValue, int length)
		{
			return GetUInt32s(0, maxValue, length);
		}
		/// <summary>
		/// Obtiene una secuencia de uints aleatorios.
		/// </summary>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de uints.</returns>
		[CLSCompliant(false)]
		public static uint[] GetUInt32s(int length)
		{
			return GetUInt32s(0, uint.MaxValue, length);
		}
		#endregion

		#region UInt64s
		/// <summary>
		/// Obtiene un ulong aleatorio en [minValue..maxValue).
		/// </summary>
		/// <param name="minValue">Valor inferior.</param>
		/// <param name="maxValue">Valor superior.</param>
		/// <returns>Ulong aleatorio.</returns>
		[CLSCompliant(false)]
		public static ulong GetUInt64(ulong minValue, ulong maxValue)
		{
			// Above 2^53 a double cannot hold every integer, so wide ranges only produce values on
			// a coarser grid. The result is rounded down, so it stays below maxValue.
			return System.Convert.ToUInt64(System.Math.Floor(getDouble() * System.Convert.ToDouble(maxValue - minValue) + System.Convert.ToDouble(minValue)));
		}
		/// <summary>
		/// Obtiene un ulong aleatorio en [0..maxValue).
		/// </summary>
		/// <param name="maximum">Valor superior.</param>
		/// <returns>Ulong aleatorio.</returns>
		[CLSCompliant(false)]
		public static ulong GetUInt64(ulong maximum)
		{
			return GetUInt64(0, maximum);
		}
		/// <summary>
		/// Obtiene un ulong aleatorio.
		/// </summary>
		/// <returns>Ulong aleatorio.</returns>
		[CLSCompliant(false)]
		public static ulong GetUInt64()
		{
			// The double form of ulong.MaxValue rounds up to 2^64; a draw below 1 still stays
			// under it once rounded down.
			return GetUInt64(0, ulong.MaxValue);
		}

		/// <summary>
		/// Obtiene una secuencia de ulongs aleatorios.
		/// </summary>
		/// <param name="minValue">Valor inferior.</param>
		/// <param name="maxValue">Valor superior.</param>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de ulongs.</returns>
		[CLSCompliant(false)]
		public static ulong[] GetUInt64s(ulong minValue, ulong maxValue, int length)
		{
			ulong[] random = new ulong[length];

			for (int i = 0; i < length; i++)
				random[i] = GetUInt64(minValue, maxValue);

			return random;
		}
		/// <summary>
		/// Obtiene una secuencia de ulongs aleatorios.
		/// </summary>
		/// <param name="maxValue">Valor superior.</param>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de ulongs.</returns>
		[CLSCompliant(false)]
		public static ulong[] GetUInt64s(ulong maxValue, int length)
		{
			return GetUInt64s(0, maxValue, length);
		}
		/// <summary>
		/// Obtiene una secuencia de ulongs aleatorios.
		/// </summary>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de ulongs.</returns>
		[CLSCompliant(false)]
		public static ulong[] GetUInt64s(int length)
		{
			return GetUInt64s(0, ulong.MaxValue, length);
		}
		#endregion

		#region Int16s
		/// <summary>
		/// Obtiene un short aleatorio en [minValue..maxValue).
		/// </summary>
		/// <param name="minValue">Valor inferior.</param>
		/// <param name="maxValue">Valor superior.</param>
		/// <returns>Short aleatorio.</returns>
		public static short GetInt16(short minValue, short maxValue)
		{
			// This goes through the int generator, so maxValue is exclusive and Random.Next throws
			// if minValue is greater than maxValue.
			return (short)GetInt32(minValue, maxValue);
		}
		/// <summary>
		/// Obtiene un short aleatorio en [short.MinValue..maxValue).
		/// </summary>
		/// <param name="maxValue">Valor superior.</param>
		/// <returns>Short aleatorio.</returns>
		public static short GetInt16(short maxValue)
		{
			return GetInt16(short.MinValue, maxValue);
		}
		/// <summary>
		/// Obtiene un short aleatorio.
		/// </summary>
		/// <returns>Short aleatorio.</returns>
		public static short GetInt16()
		{
			// Results run from -32768 to 32766.
			return GetInt16(short.MinValue, short.MaxValue);
		}

		/// <summary>
		/// Obtiene una secuencia de shorts aleatorios.
		/// </summary>
		/// <param name="minValue">Valor inferior.</param>
		/// <param name="maxValue">Valor superior.</param>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de shorts.</returns>
		public static short[] GetInt16s(short minValue, short maxValue, int length)
		{
			short[] random = new short[length];

			for (int i = 0; i < length; i++)
				random[i] = GetInt16(minValue, maxValue);

			return random;
		}
		/// <summary>
		/// Obtiene una secuencia de shorts aleatorios.
		/// </summary>
		/// <param name="maxValue">Valor superior.</param>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de shorts.</returns>
		public static short[] GetInt16s(short maxValue, int length)
		{
			return GetInt16s(short.MinValue, maxValue, length);
		}
		/// <summary>
		/// Obtiene una secuencia de shorts aleatorios.
		/// </summary>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de shorts.</returns>
		public static short[] GetInt16s(int length)
		{
			return GetInt16s(short.MinValue, short.MaxValue, length);
		}
		#endregion

		#region Int32s
		/// <summary>
		/// Obtiene un int aleatorio en [minValue..maxValue).
		/// </summary>
		/// <param name="minValue">Valor inferior.</param>
		/// <param name="maxValue">Valor superior.</param>
		/// <returns>Int aleatorio.</returns>
		public static int GetInt32(int minValue, int maxValue)
		{
			// Random.Next(min, max) returns min when both bounds are equal and throws
			// ArgumentOutOfRangeException when min is greater than max.
			return new System.Random(getRandomSeed()).Next(minValue, maxValue);
		}
		/// <summary>
		/// Obtiene un int aleatorio en [int.MinValue..maxValue).
		/// </summary>
		/// <param name="maxValue">Valor superior.</param>
		/// <returns>Int aleatorio.</returns>
		public static int GetInt32(int maxValue)
		{
			// The lower bound is int.MinValue rather than 0, so results may be negative.
			return GetInt32(int.MinValue, maxValue);
		}
		/// <summary>
		/// Obtiene un int aleatorio.
		/// </summary>
		/// <returns>Int aleatorio.</returns>
		public static int GetInt32()
		{
			// int.MaxValue is excluded, so the largest possible result is 2147483646.
			return GetInt32(int.MinValue, int.MaxValue);
		}

		/// <summary>
		/// Obtiene una secuencia de ints aleatorios.
		/// </summary>
		/// <param name="minValue">Valor inferior.</param>
		/// <param name="maxValue">Valor superior.</param>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de ints.</returns>
		public static int[] GetInt32s(int minValue, int maxValue, int length)
		{
			int[] random = new int[length];

			for (int i = 0; i < length; i++)
				random[i] = GetInt32(minValue, maxValue);

			return random;
		}
		/// <summary>
		/// Obtiene una secuencia de ints aleatorios.
		/// </summary>
		/// <param name="maxValue">Valor superior.</param>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de ints.</returns>
		public static int[] GetInt32s(int maxValue, int length)
		{
			return GetInt32s(int.MinValue, maxValue, length);
		}
		/// <summary>
		/// Obtiene una secuencia de ints aleatorios.
		/// </summary>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de ints.</returns>
		public static int[] GetInt32s(int length)
		{
			return GetInt32s(int.MinValue, int.MaxValue, length);
		}
		#endregion

		#region Int64s
		/// <summary>
		/// Obtiene un long aleatorio en [minValue..maxValue).
		/// </summary>
		/// <param name="minValue">Valor inferior.</param>
		/// <param name="maxValue">Valor superior.</param>
		/// <returns>Long aleatorio.</returns>
		public static long GetInt64(long minValue, long maxValue)
		{
			// One draw r is shared by both terms so the result is a weighted mix of the two
			// bounds.
			double r = getDouble();

			// This is linear interpolation, r * max + (1 - r) * min. For example, with r = 0.25 on
			// (0, 100) the result is 25. Interpolating instead of subtracting the bounds avoids
			// the long overflow that max - min would cause for (long.MinValue, long.MaxValue).
			// The result is rounded down, so it stays below maxValue.
			return System.Convert.ToInt64(System.Math.Floor(r * System.Convert.ToDouble(maxValue) + (1 - r) * System.Convert.ToDouble(minValue)));
		}
		/// <summary>
		/// Obtiene un long aleatorio en [long.MinValue..maxValue).
		/// </summary>
		/// <param name="maximum">Valor superior.</param>
		/// <returns>Long aleatorio.</returns>
		public static long GetInt64(long maximum)
		{
			// The lower bound is long.MinValue, so results may be negative.
			return GetInt64(long.MinValue, maximum);
		}
		/// <summary>
		/// Obtiene un long aleatorio.
		/// </summary>
		/// <returns>Long aleatorio.</returns>
		public static long GetInt64()
		{
			return GetInt64(long.MinValue, long.MaxValue);
		}

		/// <summary>
		/// Obtiene una secuencia de longs aleatorios.
		/// </summary>
		/// <param name="minValue">Valor inferior.</param>
		/// <param name="maxValue">Valor superior.</param>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de longs.</returns>
		public static long[] GetInt64s(long minValue, long maxValue, int length)
		{
			long[] random = new long[length];

			for (int i = 0; i < length; i++)
				random[i] = GetInt64(minValue, maxValue);

			return random;
		}
		/// <summary>
		/// Obtiene una secuencia de longs aleatorios.
		/// </summary>
		/// <param name="maxValue">Valor superior.</param>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de longs.</returns>
		public static long[] GetInt64s(long maxValue, int length)
		{
			return GetInt64s(long.MinValue, maxValue, length);
		}
		/// <summary>
		/// Obtiene una secuencia de longs aleatorios.
		/// </summary>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de longs.</returns>
		public static long[] GetInt64s(int length)
		{
			return GetInt64s(long.MinValue, long.MaxValue, length);
		}
		#endregion

		#region Decimals
		/// <summary>
		/// Obtiene un decimal aleatorio en [minValue..maxValue).
		/// </summary>
		/// <param name="minValue">Valor inferior.</param>
		/// <param name="maxValue">Valor superior.</param>
		/// <returns>Decimal aleatorio.</returns>
		public static decimal GetDecimal(decimal minValue, decimal maxValue)
		{
			// The double-to-decimal conversion keeps at most about 15 significant digits of r.
			decimal r = System.Convert.ToDecimal(getDouble());

			// This uses the same interpolation as GetInt64, so no max - min term is formed. For
			// example, with r = 0.5 on (-10, 10) the result is 0.
			return r * maxValue + (1 - r) * minValue;
		}
		/// <summary>
		/// Obtiene un decimal aleatorio en [decimal.MinValue..maxValue).
		/// </summary>
		/// <param name="maxValue">Valor superior.</param>
		/// <returns>Decimal aleatorio.</returns>
		public static decimal GetDecimal(decimal maxValue)
		{
			return GetDecimal(decimal.MinValue, maxValue);
		}
		/// <summary>
		/// Obtiene un decimal aleatorio.
		/// </summary>
		/// <returns>Decimal aleatorio.</returns>
		public static decimal GetDecimal()
		{
			// The minimum comes from the one-argument overload, so this spans decimal.MinValue to
			// decimal.MaxValue.
			return GetDecimal(decimal.MaxValue);
		}

		/// <summary>
		/// Obtiene una secuencia de decimales aleatorios.
		/// </summary>
		/// <param name="minValue">Valor inferior.</param>
		/// <param name="maxValue">Valor superior.</param>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de decimales.</returns>
		public static decimal[] GetDecimals(decimal minValue, decimal maxValue, int length)
		{
			decimal[] random = new decimal[length];

			for (int i = 0; i < length; i++)
				random[i] = GetDecimal(minValue, maxValue);

			return random;
		}
		/// <summary>
		/// Obtiene una secuencia de decimales aleatorios.
		/// </summary>
		/// <param name="maxValue">Valor superior.</param>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de decimales.</returns>
		public static decimal[] GetDecimals(decimal maxValue, int length)
		{
			return GetDecimals(decimal.MinValue, maxValue, length);
		}
		/// <summary>
		/// Obtiene una secuencia de decimales aleatorios.
		/// </summary>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de decimales.</returns>
		public static decimal[] GetDecimals(int length)
		{
			return GetDecimals(decimal.MaxValue, length);
		}
		#endregion

		#region Singles
		/// <summary>
		/// Obtiene un float aleatorio en [minValue..maxValue).
		/// </summary>
		/// <param name="minValue">Valor inferior.</param>
		/// <param name="maxValue">Valor superior.</param>
		/// <returns>Float aleatorio.</returns>
		public static float GetSingle(float minValue, float maxValue)
		{
			double r = getDouble();

			// The interpolation is done in double so the two float bounds cannot overflow when
			// combined. The final narrowing rounds to the nearest float.
			return System.Convert.ToSingle(r * System.Convert.ToDouble(maxValue) + (1 - r) * System.Convert.ToDouble(minValue));
		}
		/// <summary>
		/// Obtiene un float aleatorio en [float.MinValue..maxValue).
		/// </summary>
		/// <param name="maxValue">Valor superior.</param>
		/// <returns>Float aleatorio.</returns>
		public static float GetSingle(float maxValue)
		{
			return GetSingle(float.MinValue, maxValue);
		}
		/// <summary>
		/// Obtiene un float aleatorio.
		/// </summary>
		/// <returns>Float aleatorio.</returns>
		public static float GetSingle()
		{
			return GetSingle(float.MaxValue);
		}

		/// <summary>
		/// Obtiene una secuencia de floats aleatorios.
		/// </summary>
		/// <param name="minValue">Valor inferior.</param>
		/// <param name="maxValue">Valor superior.</param>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de floats.</returns>
		public static float[] GetSingles(float minValue, float maxValue, int length)
		{
			float[] random = new float[length];

			for (int i = 0; i < length; i++)
				random[i] = GetSingle(minValue, maxValue);

			return random;
		}
		/// <summary>
		/// Obtiene una secuencia de floats aleatorios.
		/// </summary>
		/// <param name="maxValue">Valor superior.</param>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de floats.</returns>
		public static float[] GetSingles(float maxValue, int length)
		{
			return GetSingles(float.MinValue, maxValue, length);
		}
		/// <summary>
		/// Obtiene una secuencia de floats aleatorios.
		/// </summary>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de floats.</returns>
		public static float[] GetSingles(int length)
		{
			return GetSingles(float.MaxValue, length);
		}
		#endregion

		#region Doubles
		/// <summary>
		/// Obtiene un double aleatorio en [minValue..maxValue).
		/// </summary>
		/// <param name="minValue">Valor inferior.</param>
		/// <param name="maxValue">Valor superior.</param>
		/// <returns>Double aleatorio.</returns>
		public static double GetDouble(double minValue, double maxValue)
		{
			double r = getDouble();

			// This uses the same interpolation as GetInt64, so no max - min term is formed and
			// (double.MinValue, double.MaxValue) stays finite. For example, (-1, 1) with r = 0.75
			// gives 0.5.
			return r * maxValue + (1 - r) * minValue;
		}
		/// <summary>
		/// Obtiene un double aleatorio en [double.MinValue..maxValue).
		/// </summary>
		/// <param name="maxValue">Valor superior.</param>
		/// <returns>Double aleatorio.</returns>
		public static double GetDouble(double maxValue)
		{
			return GetDouble(double.MinValue, maxValue);
		}
		/// <summary>
		/// Obtiene un double aleatorio.
		/// </summary>
		/// <returns>Double aleatorio.</returns>
		public static double GetDouble()
		{
			// The bounds used here are double.MinValue and double.MaxValue.
			return GetDouble(double.MaxValue);
		}

		/// <summary>
		/// Obtiene una secuencia de doubles aleatorios.
		/// </summary>
		/// <param name="minValue">Valor inferior.</param>
		/// <param name="maxValue">Valor superior.</param>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de doubles.</returns>
		public static double[] GetDoubles(double minValue, double maxValue, int length)
		{
			double[] random = new double[length];

			for (int i = 0; i < length; i++)
				random[i] = GetDouble(minValue, maxValue);

			return random;
		}
		/// <summary>
		/// Obtiene una secuencia de doubles aleatorios.
		/// </summary>
		/// <param name="maxValue">Valor superior.</param>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de doubles.</returns>
		public static double[] GetDoubles(double maxValue, int length)
		{
			return GetDoubles(double.MinValue, maxValue, length);
		}
		/// <summary>
		/// Obtiene una secuencia de doubles aleatorios.
		/// </summary>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de doubles.</returns>
		public static double[] GetDoubles(int length)
		{
			return GetDoubles(double.MaxValue, length);
		}
		#endregion

		#region DateTimes
		/// <summary>
		/// Obtiene una fecha/hora aleatoria en [minValue..maxValue).
		/// </summary>
		/// <param name="minValue">Valor inferior.</param>
		/// <param name="maxValue">Valor superior.</param>
		/// <returns>Fecha/Hora aleatoria.</returns>
		public static System.DateTime GetDateTime(System.DateTime minValue, System.DateTime maxValue)
		{
			// Ticks are drawn through GetInt64, so the upper bound is not reached. The DateTime
			// constructor throws if the ticks fall outside DateTime's valid range.
			return new System.DateTime(Randomizer.GetInt64(minValue.Ticks, maxValue.Ticks));
		}
		/// <summary>
		/// Obtiene una fecha/hora aleatoria en [DateTime.MinValue..maxValue).
		/// </summary>
		/// <param name="maxValue">Valor superior.</param>
		/// <returns>Fecha/Hora aleatoria.</returns>
		public static System.DateTime GetDateTime(System.DateTime maxValue)
		{
			// DateTime.MinValue has zero ticks, so this draws from the start of the calendar.
			return Randomizer.GetDateTime(System.DateTime.MinValue, maxValue);
		}
		/// <summary>
		/// Obtiene una fecha/hora aleatoria.
		/// </summary>
		/// <returns>Fecha/Hora aleatoria.</returns>
		public static System.DateTime GetDateTime()
		{
			return Randomizer.GetDateTime(System.DateTime.MaxValue);
		}

		/// <summary>
		/// Obtiene una secuencia de fechas/horas aleatorias.
		/// </summary>
		/// <param name="minValue">Valor inferior.</param>
		/// <param name="maxValue">Valor superior.</param>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de fechas/horas.</returns>
		public static System.DateTime[] GetDateTimes(System.DateTime minValue, System.DateTime maxValue, int length)
		{
			System.DateTime[] random = new System.DateTime[length];

			for (int i = 0; i < length; i++)
				random[i] = Randomizer.GetDateTime(minValue, maxValue);

			return random;
		}
		/// <summary>
		/// Obtiene una secuencia de fechas/horas aleatorias.
		/// </summary>
		/// <param name="maxValue">Valor superior.</param>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de fechas/horas.</returns>
		public static System.DateTime[] GetDateTimes(System.DateTime maxValue, int length)
		{
			return GetDateTimes(System.DateTime.MinValue, maxValue, length);
		}
		/// <summary>
		/// Obtiene una secuencia de fechas/horas aleatorias.
		/// </summary>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de fechas/horas.</returns>
		public static System.DateTime[] GetDateTimes(int length)
		{
			return GetDateTimes(System.DateTime.MaxValue, length);
		}
		#endregion

		#region TimeSpans
		/// <summary>
		/// Obtiene una medida de tiempo aleatoria en [minValue..maxValue).
		/// </summary>
		/// <param name="minValue">Valor inferior.</param>
		/// <param name="maxValue">Valor superior.</param>
		/// <returns>Medida de tiempo aleatoria.</returns>
		public static System.TimeSpan GetTimeSpan(System.TimeSpan minValue, System.TimeSpan maxValue)
		{
			// TimeSpan accepts any long tick count, so any GetInt64 result is a valid duration,
			// including negative ones.
			return new System.TimeSpan(Randomizer.GetInt64(minValue.Ticks, maxValue.Ticks));
		}
		/// <summary>
		/// Obtiene una medida de tiempo aleatoria en [TimeSpan.MinValue..maxValue).
		/// </summary>
		/// <param name="maxValue">Valor superior.</param>
		/// <returns>Medida de tiempo aleatoria.</returns>
		public static System.TimeSpan GetTimeSpan(System.TimeSpan maxValue)
		{
			return Randomizer.GetTimeSpan(System.TimeSpan.MinValue, maxValue);
		}
		/// <summary>
		/// Obtiene una medida de tiempo aleatoria.
		/// </summary>
		/// <returns>Medida de tiempo aleatoria.</returns>
		public static System.TimeSpan GetTimeSpan()
		{
			return Randomizer.GetTimeSpan(System.TimeSpan.MaxValue);
		}

		/// <summary>
		/// Obtiene una secuencia de medidas de tiempo aleatorias.
		/// </summary>
		/// <param name="minValue">Valor inferior.</param>
		/// <param name="maxValue">Valor superior.</param>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de medidas de tiempo.</returns>
		public static System.TimeSpan[] GetTimeSpans(System.TimeSpan minValue, System.TimeSpan maxValue, int length)
		{
			System.TimeSpan[] random = new System.TimeSpan[length];

			for (int i = 0; i < length; i++)
				random[i] = Randomizer.GetTimeSpan(minValue, maxValue);

			return random;
		}
		/// <summary>
		/// Obtiene una secuencia de medidas de tiempo aleatorias.
		/// </summary>
		/// <param name="maxValue">Valor superior.</param>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de medidas de tiempo.</returns>
		public static System.TimeSpan[] GetTimeSpans(System.TimeSpan maxValue, int length)
		{
			return GetTimeSpans(System.TimeSpan.MinValue, maxValue, length);
		}
		/// <summary>
		/// Obtiene una secuencia de medidas de tiempo aleatorias.
		/// </summary>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de medidas de tiempo.</returns>
		public static System.TimeSpan[] GetTimeSpans(int length)
		{
			return GetTimeSpans(System.TimeSpan.MaxValue, length);
		}
		#endregion

		#region Strings
		/// <summary>
		/// Obtiene una nueva cadena de texto aleatoria.
		/// </summary>
		/// <param name="alphabet">Caracteres admitidos.</param>
		/// <param name="length">Longitud de la cadena.</param>
		/// <returns>Cadena de texto aleatoria.</returns>
		public static string GetString(string alphabet, int length)
		{
			// Each index lies in [0, alphabet.Length), so every index is a valid position in the
			// alphabet. The alphabet must not be empty when length is greater than 0, and a null
			// alphabet throws on .Length.
			int[] random = Randomizer.GetInt32s(0, alphabet.Length, length);
			// The builder starts with default capacity and grows as characters are appended.
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			foreach (int index in random)
				sb.Append(alphabet[index]);

			return sb.ToString();
		}
		/// <summary>
		/// Obtiene una nueva cadena de texto aleatoria.
		/// </summary>
		/// <param name="alphabet">Caracteres admitidos.</param>
		/// <param name="minLength">Longitud mínima de la cadena.</param>
		/// <param name="maxLength">Longitud máxima de la cadena.</param>
		/// <returns>Cadena de texto aleatoria.</returns>
		public static string GetString(string alphabet, int minLength, int maxLength)
		{
			// maxLength is exclusive. For example, (alphabet, 3, 6) gives strings of 3 to 5
			// characters. Equal bounds give exactly that length.
			return GetString(alphabet, Randomizer.GetInt32(minLength, maxLength));
		}

		/// <summary>
		/// Obtiene una secuencia de cadenas de texto aleatorias.
		/// </summary>
		/// <param name="alphabet">Caracteres admitidos.</param>
		/// <param name="minLength">Longitud mínima de la cadena.</param>
		/// <param name="maxLength">Longitud máxima de la cadena.</param>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de cadenas de texto.</returns>
		public static string[] GetStrings(string alphabet, int minLength, int maxLength, int length)
		{
			// Each string draws its own length independently.
			string[] random = new string[length];
			for (int i = 0; i < length; i++)
				random[i] = GetString(alphabet, minLength, maxLength);

			return random;
		}
		/// <summary>
		/// Obtiene una secuencia de cadenas de texto aleatorias.
		/// </summary>
		/// <param name="alphabet">Caracteres admitidos.</param>
		/// <param name="stringLength">Longitud fija de la cadena de texto.</param>
		/// <param name="length">Longitud de la secuencia.</param>
		/// <returns>Secuencia de cadenas de texto.</returns>
		public static string[] GetStrings(string alphabet, int stringLength, int length)
		{
			// Passing the same value as both bounds relies on Random.Next(n, n) returning n, which
			// fixes every string's length.
			return Randomizer.GetStrings(alphabet, stringLength, stringLength, length);
		}
		#endregion

		#region Variables
		/// <summary>
		/// Proveedor RNG.
		/// </summary>
		private static RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
		#endregion
	}
}
