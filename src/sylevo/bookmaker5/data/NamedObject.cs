/*
 * Base for named data objects, holding Name, ShortSign and Description strings. Each property is
 * virtual, so subclasses can compute the values. ToString prefers Name and falls back to the
 * inherited text when Name is empty. CompareTo orders objects by those ToString results, so a
 * subclass that overrides ToString or Name also changes the sort order.
 */
using System;
using homegrown.data;
using homegrown.globalization;
using homegrown.text;

namespace sylevo.bookmaker5.data
{
    public class NamedObject : homegrown.data.Object, IComparable
    {
        public virtual String Name
        {
            get { return name; }
            set { name = value; }
        }

        public virtual String ShortSign
        {
            get { return shortSign; }
            set { shortSign = value; }
        }

        public virtual String Description
        {
            get { return description; }
            set { description = value; }
        }

        private string name = "";

        private string shortSign = "";

        private string description = "";

        public NamedObject()
		{
		}

        public override string ToString()
        {
            if (!StringConverter.IsEmpty(Name))
                return Name;

            return base.ToString();
        }

        #region IComparable Members

        /// <summary>
        /// Objects that are not NamedObject, including null, compare as equal (0). Otherwise the
        /// ToString texts are compared culture-aware, e.g. "Alpha" against "Beta" gives a negative
        /// result.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is NamedObject)
            {
                NamedObject no = (NamedObject)obj;
                return ToString().CompareTo(no.ToString());
            }
            return 0;
        }

        #endregion
    }
}
