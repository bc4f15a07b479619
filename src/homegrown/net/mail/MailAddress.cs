/*
 * Holds an immutable email address and its display name, compared by value. Two instances are
 * equal only when both strings match exactly, case included, and ToString renders "Name
 * <address>".
 */
namespace homegrown.net.mail
{
    public class MailAddress
    {
        private readonly string _address;
        private readonly string _displayName;

        public MailAddress(string address, string displayName)
        {
            _address = address;
            _displayName = displayName;
        }

        public string Address
        {
            get { return _address; }
        }

        public string DisplayName
        {
            get { return _displayName; }
        }

        public override string ToString()
        {
            return string.Format("{0} <{1}>", _displayName, _address);
        }

        #region Equals and operators
        protected bool Equals(MailAddress other)
        {
            // Ordinal comparison, so two addresses that differ only in letter case are not equal.
            return string.Equals(_address, other._address) && string.Equals(_displayName, other._displayName);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requiring the exact same runtime type keeps a derived instance from equalling a base
            // instance.
            if (obj.GetType() != GetType()) return false;
            return Equals((MailAddress) obj);
        }

        public override int GetHashCode()
        {
            // Multiplying by 397 before the XOR keeps swapped address and name values from
            // producing the same hash.
            unchecked { return ((_address != null ? _address.GetHashCode() : 0)*397) ^ (_displayName != null ? _displayName.GetHashCode() : 0); }
        }

        public static bool operator ==(MailAddress left, MailAddress right)
        {
            // Uses object.Equals so that comparing with null, or null with null, does not throw.
            return object.Equals(left, right);
        }

        public static bool operator !=(MailAddress left, MailAddress right)
        {
            return !object.Equals(left, right);
        }
        #endregion
    }
}
