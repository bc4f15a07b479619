/*
 * Language record built on NamedObject, holding flags, an encoding name and an external ID of any
 * type. Identifier is an alias for ShortSign, so setting either changes both, and User.Language
 * reads that same value.
 */
using System;
using System.Text;
using homegrown.reflection;
using homegrown.data;
using homegrown.property;

namespace sylevo.bookmaker5.data
{
    public class Lang : NamedObject
    {
        private LangFlags flags;

        public LangFlags Flags
        {
            get { return this.flags; }
            set { this.flags = value; }
        }

        public string Identifier
        {
            get { return ShortSign; }
            set { ShortSign = value; }
        }

        private string encoding = "";

        public string Encoding
        {
            get { return this.encoding; }
            set { this.encoding = value; }
        }

        private object externalID;

        public object ExternalID
        {
            get { return this.externalID; }
            set { this.externalID = value; }
        }
    }
}
