/*
 * Holds MailAlternateView items in the list inherited from CollectionBase; Add and Remove are
 * typed wrappers over that list, and Dispose passes disposal on to each view it holds.
 */
#region Using Directives

using System;
using System.Collections;

#endregion

namespace homegrown.net.mail
{
	/// <summary>
	/// <para>
	/// A collection of <see cref="MailAlternateView"/> objects.</para> 
	/// </summary>
	public sealed class MailAlternateViewCollection : CollectionBase, IDisposable
	{
		#region IDispose

		public void Dispose()
		{
			foreach(MailAlternateView alternateView in this.InnerList)
			{
				alternateView.Dispose();
			}
		}

		#endregion

        #region Add 			Remove

		public void Add(MailAlternateView item)
		{
			this.InnerList.Add(item);
		}

		public void Remove(MailAlternateView item)
		{
			this.InnerList.Remove(item);
		}

        #endregion
	}
}
