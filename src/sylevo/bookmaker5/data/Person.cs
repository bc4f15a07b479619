/*
 * Person data on top of NamedObject: first and last name, salutation, title, birthday and
 * language. Name is not kept independently but is rebuilt from LastName and FirstName on every
 * read. The result is written back into the base field, so NamedObject.ToString and CompareTo work
 * with the composed name.
 */
using System;
using System.Text;
using homegrown.data;
using homegrown.reflection;
using homegrown.property;

namespace sylevo.bookmaker5.data
{
    public class Person : NamedObject
    {
        private String firstName = "";

        private String lastName = "";

        /// <summary>
        /// Only the getter is overridden, so the base setter stores an assigned Name but the next
        /// read replaces it. E.g. LastName "B" and FirstName "A" give "B A"; with FirstName empty,
        /// "B " is trimmed to "B".
        /// </summary>
        public override String Name
        {
            get
            {
                System.Text.StringBuilder name = new System.Text.StringBuilder();
                name.Append(LastName);
                name.Append(" ");
                name.Append(firstName);
                base.Name = name.ToString().Trim();
                return base.Name; 
            }
        }

        /// <summary>
        /// Gets or sets the first name of this person
        /// </summary>
        public String FirstName
        {
            get { return firstName; }
            set { this.firstName = value; }
        }

        /// <summary>
        /// Gets or sets the last name of this person
        /// </summary>
        public String LastName
        {
            get { return lastName; }
            set { this.lastName = value; }
        }

        private SalutationType salutation;

        public SalutationType Salutation
        {
            get { return this.salutation; }
            set { this.salutation = value; }
        }

        private String title = "";

        public String Title
        {
            get { return this.title; }
            set { this.title = value; }
        }

        /// <summary>
        /// Defaults to the moment the object is constructed, not to an unset value.
        /// </summary>
        private DateTime birthday = DateTime.Now;

        public DateTime Birthday
        {
            get { return this.birthday; }
            set { this.birthday = value; }
        }

        private Lang lang;

        public Lang Lang
        {
            get { return this.lang; }
            set { this.lang = value; }
        }
    }
}
