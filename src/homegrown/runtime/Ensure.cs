/*
 * Offers three null checks: NotNull and Result.NotNull throw EnsureNotNullException with a
 * contract-violation message, while Argument.NotNull throws ArgumentNullException.
 */
namespace homegrown.runtime
{
	using System;

	/// <summary>
	/// Allows the developer to verify method preconditions and postconditions.
	/// </summary>
	public class Ensure
	{
		public static void NotNull(object val, string message)
		{
			if(val == null)
			{
				throw new EnsureNotNullException("Contract violation, " + message);
			}
		}
		
		public class Result
		{
			public static void NotNull(object result)
			{
				if(result == null)
				{
					throw new EnsureNotNullException("Contract violation, result is null");
				}
			}
		}
		public class Argument
		{
			/// <summary>
			/// The parameter name comes first here, unlike the value-first order of the other
			/// checks.
			/// </summary>
			public static void NotNull(string paramName, object param)
			{
				if(param == null)
				{
					throw new ArgumentNullException(paramName);
				}
			}
		}
	}
}
