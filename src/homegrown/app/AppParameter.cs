/*
 * Holds one command-line parameter: its name and the list of values that followed it.
 */
using homegrown.text;

namespace homegrown.app
{
    public class AppParameter
    {
        private string name;
        private StringList values = new StringList();

        public bool HasValues { get { return values != null && values.Count > 0; } }
        /// <summary>
        /// Returns the first value, or null when the list is empty or null.
        /// </summary>
        public string Value { get { if (!HasValues) return null; else return Values[0]; } }
        public StringList Values { get { return values; } }
        public string Name { get { return name; } }

        public AppParameter() { }
        public AppParameter(string name) { this.name = name; }
        public AppParameter(string name, StringList values) : this(name) { this.values = values; }
        public AppParameter(string name, params string[] values) : this(name) { this.values = new StringList(values); }
    }
}
