/*
 * Keeps an ordered set of mail addresses that skips duplicates and joins them with commas for
 * display.
 */
using System.Collections;
using System.Text;

namespace homegrown.net.mail
{
    public class MailAddressCollection : CollectionBase
    {

        public void Add(MailAddress address)
        {
            // Contains uses MailAddress.Equals, so an entry counts as a duplicate only when both
            // the address and the display name match.
            if (InnerList.Contains(address))
                return;
            InnerList.Add(address);
        }

        public void Remove(MailAddress address)
        {
            InnerList.Remove(address);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            if (InnerList.Count > 0)
            {
                MailAddress address = InnerList[0] as MailAddress;
                sb.Append(address);
            }
            // Starting at 1 puts the separator only between entries: two entries give "A <a>, B
            // <b>".
            for (int i = 1; i < InnerList.Count ; i++)
            {
                MailAddress address = InnerList[i] as MailAddress;
                sb.Append(", ");
                sb.Append(address);
            }
            return sb.ToString();
        }
    }
}
