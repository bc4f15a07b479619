/*
 * Splits a token list into named parameters and checks them.
 */
using System;
using homegrown.text;

namespace homegrown.app
{
    public class AppParameterList : NamedList<AppParameter>
    {
        protected override string GetName(string indexName, AppParameter item)
        {
            return item.Name;
        }
        /// <summary>
        /// Clears the list, then starts a parameter at each token beginning with '-' or '/' and
        /// drops that prefix. Following tokens become its values, and tokens before the first
        /// switch are discarded. For example, ["x", "-in", "a", "b", "/v"] gives in=[a, b] and
        /// v=[]. Lookups are case-insensitive because the list uses default options.
        /// </summary>
        public void Parse(StringList sl)
        {
            this.Clear();
            AppParameter p = null;
            for (int index = 0; index < sl.Count; index++)
            {
                // An empty token is never a switch.
                if (sl[index].Length > 0 && (sl[index][0] == '-' || sl[index][0] == '/'))
                {
                    p = new AppParameter(sl[index].Substring(1));
                    Add(p);
                }
                else
                {
                    if (p != null) p.Values.Add(sl[index]);
                }
            }
        }
        /// <summary>
        /// Checks in order: missing, then too few values against the first occurrence of that name.
        /// The caller evaluates additionalCondition beforehand, and its failure throws even when
        /// the parameter is absent and optional.
        /// </summary>
        public void CheckParameter(string name, int minValueCount, bool optional, bool additionalCondition)
        {
            AppParameter p = this[name];
            if (p == null && !optional)
            {
                throw new AppParameterException(name, AppParameterCheckResult.Missing, string.Format("Parameter '{0}' is missing and not optional", name));
            }
            if (p != null && (p.Values.Count < minValueCount))
            {
                throw new AppParameterException(name, AppParameterCheckResult.NotEnoughValues, string.Format("More values for Parameter '{0}' expected", name));
            }
            if (!additionalCondition)
            {
                throw new AppParameterException(name, AppParameterCheckResult.InvalidArgument, string.Format("Parameter '{0}' has one or more invalid values", name));
            }
        }
        public void CheckParameter(string name, int minValueCount, bool optional)
        {
            CheckParameter(name, minValueCount, optional, true);
        }
        public bool HasParameter(string name, int valueCount)
        {
            return Contains(name) && (this[name].Values.Count >= valueCount);

        }
    }
}
