namespace homegrown.net
{
    using System;
    using System.Collections;
    using System.Net;
    using System.Text.RegularExpressions;

    using homegrown.util;

    /// <summary>
    /// Provides support for XForwardedFor IIS authentication mode type.
    /// </summary>
    /// <remarks>
    /// Apache's mod_proxy_add_forward.c was used as reference for this implementation of the X-Forwarded-For HTTP header field convention.
    /// </remarks>
    public class XForwardedFor
    {
        #region Constructors

        public XForwardedFor(bool trustAll)
        {
            this._trustAll = trustAll;

            this._trustedServers = new ArrayList();
        }

        #endregion

        #region Properties

        public IEnumerable TrustedServers
        {
            get
            {
                return this._trustedServers;
            }
        }

        #endregion

        #region Methods

        public void AddTrustedServer(IPAddress address)
        {
            this._trustedServers.Add(address);
        }

        /// <summary>
        /// Determines the actual client ip address by taking into account: the xforwardedfor IIS URL rewrite capabilities (eg request coming from another client via a proxy), whether or not the last proxy ip lies within a list of trusted servers, it creates a chain of trust and on that basis it determines the origin of the request.
        /// </summary>
        /// <param name="xForwardedForHeader">A <see cref="String"/> that represents the list of ip addresses via which the response was made to the original client via the X-Forwarded-For header.</param>
        /// <param name="userHostAddress">A <see cref="String"/> that represents the remote ip address in string format.</param>
        /// <returns>A <see cref="String"/> that represents the ip address of the actual client in string format.</returns>
        /// <remarks>
        /// NOTE the <paramref name="xForwardedForHeader"/> arg order is the opposite of what apache's qechos (response echo) page uses ie. here the closest proxy is last.
        /// </remarks>
        public string DetermineActualAddress(string xForwardedForHeader, string userHostAddress)
        {
            // An empty or missing header means no proxy was involved, so the direct peer is
            // returned as given without parsing.
            if (userHostAddress == null)
            {
                throw new ArgumentNullException("userHostAddress");
            }

            // Set the origin to userHostAddress if there is no xForwardedForHeader
            if (StringUtil.IsEmpty(xForwardedForHeader))
            {
                return userHostAddress;
            }

            // Collect the multiple ip addresses in reverse order
            string[] addrStringList = xForwardedForHeader.Split(',');

            ArrayList addrList = new ArrayList();
            foreach (string addrString in addrStringList)
            {
                string _addrString = addrString.Trim();

                // Only hex digits, dots and colons pass, so most host names in the header are
                // rejected before parsing.
                if (!AllowedIpAddrChars.IsMatch(_addrString))
                {
                    throw new ArgumentException("Invalid ip address string '" + _addrString + "'", "xForwardedForHeader", null);
                }

                try
                {
                    addrList.Add(IPAddress.Parse(_addrString));
                }
                catch (FormatException x)
                {
                    throw new ArgumentException("Invalid ip address string '" + _addrString + "'", "xForwardedForHeader", x);
                }
            }

            IPAddress _userHostAddress;
            try
            {
                _userHostAddress = IPAddress.Parse(userHostAddress);
            }
            catch (FormatException x)
            {
                throw new ArgumentException("Invalid ip address string '" + userHostAddress + "'", "userHostAddress", x);
            }

            // Both inputs are parsed before the trust decision, so a malformed entry throws even
            // when it would not affect the result.
            IPAddress result = this.DetermineActualAddress((IPAddress[])addrList.ToArray(typeof(IPAddress)), _userHostAddress);
            if (result == null)
            {
                return null;
            }

            return result.ToString();
        }

        /// <summary>
        /// Determines the actual client ip address by taking into account: the xforwardedfor IIS URL rewrite capabilities (eg request coming from another client via a proxy), whether or not the last proxy ip lies within a list of trusted servers, it creates a chain of trust and on that basis it determines the origin of the request.
        /// </summary>
        /// <param name="xForwardedForAddrs">A <see cref="IPAddress"/> array that represents the list of ip addresses via which the response was made to the original client via the X-Forwarded-For header.</param>
        /// <param name="userHostAddress">A <see cref="IPAddress"/> representing the remote address.</param>
        /// <returns>A <see cref="IPAddress"/> that represents the ip address of the actual client.</returns>
        /// <remarks>
        /// NOTE the <paramref name="xForwardedForAddrs"/> array is the opposite of what apache's qechos (response echo) page uses ie. here the closest proxy is last.
        /// </remarks>
        public IPAddress DetermineActualAddress(IPAddress[] xForwardedForAddrs, IPAddress userHostAddress)
        {
            if (xForwardedForAddrs == null)
            {
                throw new ArgumentNullException("xForwardedForAddrs");
            }

            if (userHostAddress == null)
            {
                throw new ArgumentNullException("userHostAddress");
            }

            // Set the origin to userHostAddress if there is no xforwardedfor header
            if (xForwardedForAddrs.Length < 1)
            {
                return userHostAddress;
            }

            // With trust-all the leftmost header entry, the claimed origin, is taken without any
            // checks.
            if (this._trustAll)
            {
                return xForwardedForAddrs[0];
            }

            // Test if the direct caller (ie via UserHostAddress) is NOT in trustedList, inwhich case then it was not sent via an intermediate proxy, and hence should be the destination address.
            if (!this._trustedServers.Contains(userHostAddress))
            {
                return userHostAddress;
            }

            // Collect intermediate addrs, from right to left, ignoring trusted proxies until you get one that is not trusted. Then we set the origin to this not-trusted addr -- eg web farm
            for (int i = xForwardedForAddrs.Length - 1; i > 0; i--)
            {
                IPAddress intermediateAddress = xForwardedForAddrs[i];
                if (!this._trustedServers.Contains(intermediateAddress))
                {
                    return intermediateAddress;
                }
            }

            // Set the origin to that is the last fowarder addr in chain. This will happen if all the intermediate addrs are trusted
            return xForwardedForAddrs[0];
        }

        #endregion

        #region Fields

        /// <summary>
        /// Provides the string representation of the HTTP header field name to get the list of proxy servers on which the response was made to the original client.
        /// </summary>
        public static readonly string HttpHeaderName = "X-Forwarded-For";
        /// <summary>
        /// Only a character filter; IPAddress.Parse does the real validation.
        /// </summary>
        private static readonly Regex AllowedIpAddrChars = new Regex("^[0-9a-fA-F.:]+$");

        private readonly bool _trustAll;
        private readonly IList _trustedServers;


        #endregion
    }
}
