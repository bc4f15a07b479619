/*
 * User account on top of Person, adding a logon name, password text and a list of Right objects.
 * ToString shows the person name with the logon name in brackets, and HasRight scans the rights
 * list. SetPasswordHash stores the output of GeneratePassHash in the password field, so Password
 * then returns the hash instead of the plain text.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using homegrown.editor;
using homegrown.server;
using homegrown.data;
using homegrown.reflection;
using homegrown.property;
using homegrown.component;

namespace sylevo.bookmaker5.data
{
    /// <summary>
    /// Represents an user
    /// </summary>
    public class User : Person, IUser
    {
        private string logonName = string.Empty;

        /// <summary>
        /// Holds whatever was assigned through Password, or the Base64 hash after SetPasswordHash;
        /// the setter does no conversion.
        /// </summary>
        private string password = string.Empty;

        private homegrown.data.ObjectList rights = new ObjectList(typeof(Right));

        /// <summary>
        /// Gets or sets the password of this user
        /// </summary>
        public string Password
        {
            get { return password; }
            set { this.password = value; }
        }

        /// <summary>
        /// Gets or sets the name to logon with to the system
        /// </summary>
        public string LogonName
        {
            get { return logonName; }
            set { this.logonName = value; }
        }

        /// <summary>
        /// Gets assigned rights
        /// </summary>
        public homegrown.data.ObjectList Rights
        {
            get { return rights; }
        }

        /// <summary>
        /// E.g. names "A" and "B" with logon "ab" give "B A (ab)"; when the inherited text is
        /// empty, only the logon name is returned.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder name = new System.Text.StringBuilder();
            string personPart = base.ToString();
            if (personPart.Length > 0)
            {
                name.Append(base.ToString());
                name.Append(" (");
                name.Append(LogonName);
                name.Append(")");
            }
            else
            {
                name.Append(LogonName);
            }
            return name.ToString();
        }

        /// <summary>
        /// ShortSign of the assigned Lang, or null when no Lang is set.
        /// </summary>
        public string Language
        {
            get
            {
                if (Lang != null)
                {
                    return Lang.ShortSign;
                }
                return null;
            }
        }

        /// <summary>
        /// Matches through Right.Equals(string), which lowercases the right's type name and turns
        /// underscores into dots before comparing it with the lowercased argument.
        /// </summary>
        [Obsolete("Use HasRight(RightType) instead")]
        public bool HasRight(string name)
        {
            foreach (Right r in Rights)
            {
                if (r.Equals(name))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Stops at the first right with the given type; an empty list gives false.
        /// </summary>
        public bool HasRight(RightType type)
		{
			foreach(Right r in Rights)
			{
				if (r.Type == type)
                    return true;
			}
			return false;
		}

        public void SetPasswordHash(string plainText)
        {
            password = GeneratePasswordHash(plainText);
        }

        public string GeneratePasswordHash(string plainText)
        {
            return GeneratePassHash(plainText);
        }

        /// <summary>
        /// Prepends a fixed key to the password, encodes the result as UTF-8, hashes it with MD5
        /// and returns the 16-byte digest as Base64, which is always 24 characters. The same input
        /// always yields the same text, so a stored hash can be compared with a freshly computed
        /// one.
        /// </summary>
        public static string GeneratePassHash(string pass)
        {
            //concat key to password
            string key = "=SALT_PLACEHOLDER=";
            string pwh = key + pass;

            //encode to utf8 bytes
            byte[] utf8Bytes = new byte[pwh.Length];
            utf8Bytes = System.Text.Encoding.UTF8.GetBytes(pwh);

            //compute md5 hash
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] hash = md5.ComputeHash(utf8Bytes);

            //store it as base64 encoded ascii string
            return Convert.ToBase64String(hash);
        }
    }
}
