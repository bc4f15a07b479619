using System;
using System.Data;

namespace homegrown.data
{
	/// <summary>
	/// Utility class to ease reading data from DataRow objects.
	/// </summary>
	public abstract class DataUtil
	{
		/// <summary>
		/// The private constructor together with abstract keeps this a static-only helper that
		/// cannot be instantiated or subclassed from outside.
		/// </summary>
		private DataUtil() {}
		
		/// <summary>
		/// Gets the value of the row but checks whether the column is null.
		/// </summary>
		/// <param name="r">The DataRow to get the value from.</param>
		/// <param name="columnName">Name of the column.</param>
		/// <param name="defaultValue">The default value of the column value is null.</param>
		/// <returns>The column value.</returns>
		public static object GetValue(DataRow r,string columnName,object defaultValue)
		{
			// A detached row has no table, so every lookup falls back to the default instead of
			// throwing.
			if(r.Table==null) return defaultValue;
			// A missing column is treated like a null value, so callers can read optional columns
			// from differently shaped result sets.
			if(!r.Table.Columns.Contains(columnName)) return defaultValue;
			if(r.IsNull(columnName)) return defaultValue;
			else return r[columnName];
		}
		
		/// <summary>
		/// Gets the value of the row but checks whether the column is null.
		/// </summary>
		/// <param name="r">The DataRow to get the value from.</param>
		/// <param name="index">Index of the column.</param>
		/// <param name="defaultValue">The default value of the column value is null.</param>
		/// <returns>The column value.</returns>
		public static object GetValue(DataRow r,int index,object defaultValue)
		{
			if(r.Table==null) return defaultValue;
			// Only the upper bound is checked; a negative index reaches DataRow.IsNull and throws
			// there.
			if(index>=r.Table.Columns.Count) return defaultValue;
			if(r.IsNull(index)) return defaultValue;
			else return r[index];
		}
		
		/// <summary>
		/// Gets an integer value of the row but checks whether the column is null.
		/// </summary>
		/// <param name="r">The DataRow to get the value from.</param>
		/// <param name="columnName">Name of the column.</param>
		/// <param name="defaultValue">The default value of the column value is null.</param>
		/// <returns>The column value.</returns>
		public static int GetInt32(DataRow r,string columnName,int defaultValue)
		{
			// The cast is an unboxing, so the stored value must be exactly an Int32; a bigint or
			// smallint column throws InvalidCastException rather than converting.
			return (int)GetValue(r,columnName,defaultValue);
		}
		
		/// <summary>
		/// Gets an integer value of the row but checks whether the column is null.
		/// </summary>
		/// <param name="r">The DataRow to get the value from.</param>
		/// <param name="index">Index of the column.</param>
		/// <param name="defaultValue">The default value of the column value is null.</param>
		/// <returns>The column value.</returns>
		public static int GetInt32(DataRow r,int index,int defaultValue)
		{
			return (int)GetValue(r,index,defaultValue);
		}
		
		/// <summary>
		/// Gets a double value of the row but checks whether the column is null.
		/// </summary>
		/// <param name="r">The DataRow to get the value from.</param>
		/// <param name="columnName">Name of the column.</param>
		/// <param name="defaultValue">The default value of the column value is null.</param>
		/// <returns>The column value.</returns>
		public static double GetDouble(DataRow r,string columnName,double defaultValue)
		{
			// Same unboxing rule: a decimal or float(24) column holding a non-double value throws
			// here.
			return (double)GetValue(r,columnName,defaultValue);
		}
		
		/// <summary>
		/// Gets a double value of the row but checks whether the column is null.
		/// </summary>
		/// <param name="r">The DataRow to get the value from.</param>
		/// <param name="index">Index of the column.</param>
		/// <param name="defaultValue">The default value of the column value is null.</param>
		/// <returns>The column value.</returns>
		public static double GetDouble(DataRow r,int index,double defaultValue)
		{
			return (double)GetValue(r,index,defaultValue);
		}
		
		/// <summary>
		/// Gets a DateTime value of the row but checks whether the column is null.
		/// </summary>
		/// <param name="r">The DataRow to get the value from.</param>
		/// <param name="columnName">Name of the column.</param>
		/// <param name="defaultValue">The default value of the column value is null.</param>
		/// <returns>The column value.</returns>
		public static DateTime GetDateTime(DataRow r,string columnName,DateTime defaultValue)
		{
			return (DateTime)GetValue(r,columnName,defaultValue);
		}
		
		/// <summary>
		/// Gets a DateTime value of the row but checks whether the column is null.
		/// </summary>
		/// <param name="r">The DataRow to get the value from.</param>
		/// <param name="index">Index of the column.</param>
		/// <param name="defaultValue">The default value of the column value is null.</param>
		/// <returns>The column value.</returns>
		public static DateTime GetDateTime(DataRow r,int index,DateTime defaultValue)
		{
			return (DateTime)GetValue(r,index,defaultValue);
		}
		
		/// <summary>
		/// Gets a string value of the row but checks whether the column is null.
		/// </summary>
		/// <param name="r">The DataRow to get the value from.</param>
		/// <param name="columnName">Name of the column.</param>
		/// <param name="defaultValue">The default value of the column value is null.</param>
		/// <returns>The column value.</returns>
		public static string GetString(DataRow r,string columnName,string defaultValue)
		{
			// The default passes through unchanged, so a null default yields null for DBNull or
			// missing columns.
			return (string)GetValue(r,columnName,defaultValue);
		}
		
		/// <summary>
		/// Gets a string value of the row but checks whether the column is null.
		/// </summary>
		/// <param name="r">The DataRow to get the value from.</param>
		/// <param name="index">Index of the column.</param>
		/// <param name="defaultValue">The default value of the column value is null.</param>
		/// <returns>The column value.</returns>
		public static string GetString(DataRow r,int index,string defaultValue)
		{
			return (string)GetValue(r,index,defaultValue);
		}
		
		/// <summary>
		/// Matches both a null reference and any id below 1; for "Owner" this yields "(Owner IS
		/// NULL OR Owner &lt; 1)". The name is inserted verbatim, so it must be a column name and
		/// never user input.
		/// </summary>
		public static string GetEmptyReferenceCondition(string fieldName)
		{
			return string.Format("({0} IS NULL OR {0} < 1)",fieldName);
		}
	}
}
