using System;
using System.Text;
using homegrown.data;
using homegrown.reflection;
using homegrown.globalization;
using homegrown.property;
using homegrown.util;

namespace sylevo.bookmaker5.data
{
    public class Right : NamedObject
    {
        private homegrown.data.ObjectList subRights = new ObjectList(typeof(Right));

        private RightType type;

        /// <summary>
        /// Gets or sets the type of this right
        /// </summary>
        public RightType Type
        {
            get { return type; }
            set { type = value; }
        }

        public homegrown.data.ObjectList SubRights
        {
            get
            {
                return subRights;
            }
        }
        /// <summary>
        /// Compares the name of this right to the thrown value (not case sensitive)
        /// </summary>
        /// <param name="value">Value to compare to</param>
        /// <returns>True if this right's display value equals value</returns>
        public bool Equals(string value)
        {
            // Matches the enum member name lowercased, with underscores turned into dots. For
            // example, a member A_B matches "a.b" or "A.B". A null value throws when it is
            // lowercased.
            string val = type.ToString().ToLower(Translator.LatinCulture).Replace("_", ".");
            return val.Equals(value.ToLower(Translator.LatinCulture));
        }

        public override string ToString()
        {
            System.Text.StringBuilder name = new System.Text.StringBuilder();
            // The display value is looked up by the enum's integer value, so that index must exist
            // in EnumDisplayValues.
            homegrown.reflection.Property pType = Class.GetProperty("Type");
            string typeName = (string) pType.EnumDisplayValues[(int)Type];
            // Uses the stored name only when the type has no display value.
            typeName = StringUtil.IsEmpty(typeName) ? base.Name : typeName;
            name.Append(typeName);
            if (!StringUtil.IsEmpty(Description))
            {
                name.Append(" - ");
                name.Append(Description);
            }
            return name.ToString();
        }

        /// <summary>
        /// Reads as ToString, so it includes the description. Setting it still stores the name used
        /// as the fallback.
        /// </summary>
        public override string Name
        {
            get
            {
                return ToString();
            }
            set
            {
                base.Name = value;
            }
        }
    }
}
