/*
 * Sorts in descending, case-insensitive order by comparing y to x instead of x to y.
 */
using System.Collections;

namespace homegrown
{
	public class ReverseComparer : IComparer
	{
		#region IComparer Members

		int IComparer.Compare(object x, object y)
		{
			CaseInsensitiveComparer cic = new CaseInsensitiveComparer();

			return cic.Compare(y, x);
		}

		#endregion
	}
}
