/*
 * Keeps MailAttachment items in the CollectionBase inner list behind typed Add and Remove; Dispose
 * walks the list and disposes every attachment but leaves them in the collection.
 */
#region Using Directives

using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;

#endregion

namespace homegrown.net.mail
{
	/// <summary>
	/// <para>
	/// A collection of <see cref="MailAttachment"/> objects.</para> 
	/// </summary>
	public sealed class MailAttachmentCollection : CollectionBase, IDisposable 
	{
		#region IDispose

		public void Dispose()
		{
			foreach(MailAttachment attachment in this.InnerList)
			{
				attachment.Dispose();
			}
		}

		#endregion

        #region Add 			Remove

		public void Add(MailAttachment item)
		{
			this.InnerList.Add(item);
		}

		public void Remove(MailAttachment item)
		{
			this.InnerList.Remove(item);
		}

        #endregion
	}
}
