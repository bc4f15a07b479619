/*
 * Keeps a list of items that can be found by one or more text names, each name index optionally
 * paired with a second index over a hash of that name. Subclasses supply the raw name per index
 * through GetName. GetKey lower-cases it unless CaseSensitive is set, and for an index whose name
 * ends in the hashcode suffix it takes the base index's key and hashes it. The private
 * NamedIndexList records which index names exist, and the name and hash lookups walk it, merging
 * hits from every matching index without duplicates. Both constructors register a "Name" index
 * together with its hash partner.
 */
using System;
using System.Collections.Generic;
using homegrown.util;
using homegrown.text;

namespace homegrown
{
    public abstract class NamedList<T> : IndexedList<T> where T: class
    {
        /// <summary>
        /// Any registered index whose own name ends in this text is treated as a hash index by
        /// GetKey and by the lookups; GetKey strips it by its length of 8 characters.
        /// </summary>
        private const string HASHCODE_INDEX_SUFFIX = "Hashcode";
        /// <summary>
        /// Registry of the index names created through CreateNameIndex. Its single "name" index
        /// keys each entry by the string itself, so HasIndex and the indexer are plain lookups of
        /// that string.
        /// </summary>
        private class NamedIndexList : IndexedList<string>
        {
            protected override object GetKey(string indexName, string item)
            {
                return item;
            }
            public bool HasIndex(string indexName)
            {
                return IndexOfKey("name", indexName) > -1;
            }
            public string this[string indexName]
            {
                get
                {
                    return GetItemByKey("name", indexName);
                }
            }
            public NamedIndexList()
            {
                CreateListIndex("name", true);
            }
        }
        private NamedIndexList nameIndexes = new NamedIndexList();

        private NamedListOptions options;

        protected abstract string GetName(string indexName, T item);
        protected override object GetKey(string indexName, T item)
        {
            // A plain name index returns the formatted name. For example, GetName giving "Alpha"
            // yields the key "alpha" when CaseSensitive is not set.
            if (nameIndexes.Contains(indexName) && !indexName.EndsWith(HASHCODE_INDEX_SUFFIX))
            {
                return formatName(GetName(indexName, item));
            }
            else if (indexName.EndsWith(HASHCODE_INDEX_SUFFIX))
            {
                // Strips the suffix, so "NameHashcode" gives "Name", then hashes that base index's
                // key. An unregistered base index, or any other index, yields null.
                string baseIndexName = indexName.Substring(0, indexName.Length - 8);
                if (nameIndexes.Contains(baseIndexName))
                {
                    return getNameHashCode((string)GetKey(baseIndexName, item));
                }
            }
            return null;
        }
        /// <summary>
        /// Reads the list-wide options field, not the options passed to CreateNameIndex, so case
        /// handling is the same for every index.
        /// </summary>
        private string formatName(string name)
        {
            if ((options & NamedListOptions.CaseSensitive) != NamedListOptions.CaseSensitive)
            {
                return name.ToLower();
            }
            else
            {
                return name;
            }
        }
        /// <summary>
        /// Formats before hashing, so "Alpha" and "alpha" share a hash when the list isn't
        /// case-sensitive.
        /// </summary>
        private int getNameHashCode(string name)
        {
            return StringUtil.Get11Hashcode(formatName(name));
        }
        /// <summary>
        /// Registers the name before creating the list index, so GetKey treats it as a name index
        /// for any key requested from then on. The hash partner gets the same Unique and
        /// IgnoreDuplicates settings; the third CreateListIndex argument is true unless
        /// IgnoreDuplicates is set.
        /// </summary>
        protected void CreateNameIndex(string name, NamedListOptions options, bool createHashcodeIndex)
        {
            nameIndexes.Add(name);
            CreateListIndex(name, (options & NamedListOptions.Unique) == NamedListOptions.Unique, !((options & NamedListOptions.IgnoreDuplicates) == NamedListOptions.IgnoreDuplicates));
            if (createHashcodeIndex)
            {
                string hashcodeIndexName = string.Concat(name, HASHCODE_INDEX_SUFFIX);
                nameIndexes.Add(hashcodeIndexName);
                CreateListIndex(hashcodeIndexName, (options & NamedListOptions.Unique) == NamedListOptions.Unique, !((options & NamedListOptions.IgnoreDuplicates) == NamedListOptions.IgnoreDuplicates));
            }
        }
        protected void CreateNameIndex(string name, NamedListOptions options)
        {
            CreateNameIndex(name, options, true);
        }
        /// <summary>
        /// Falls back to the list-wide options field for the index flags.
        /// </summary>
        protected void CreateNameIndex(string name, bool createHashcodeIndex)
        {
            CreateNameIndex(name, options, createHashcodeIndex);
        }
        protected void CreateNameIndex(string name)
        {
            CreateNameIndex(name, options, true);
        }
        public NamedListOptions Options { get { return options; } }
        /// <summary>
        /// Reading returns the first item matched by any plain name index, or null if none matches.
        /// Writing always goes through the "Name" index with the formatted name.
        /// </summary>
        public T this[string name]
        {
            get
            {
                List<int> indexes = IndexesOfName(name);
                if (indexes.Count > 0)
                {
                    return this[indexes[0]];
                }
                else
                {
                    return default(T);
                }
            }
            set
            {
                SetItemByKey("Name", formatName(name), value);
            }
        }
        /// <summary>
        /// Copies the keys of the given index into a new StringList.
        /// </summary>
        protected StringList GetNames(string indexName)
        {
            List<string> names = GetKeys<string>(indexName);
            StringList sl = new StringList(true);
            foreach (string s in names)
            {
                sl.Add(s);
            }
            return sl;
        }
        /// <summary>
        /// Searches every plain name index for the formatted name and merges the hits in the order
        /// found, using the dictionary to skip repeats. For example, with "Name" hitting [3] and
        /// another index hitting [3, 5], the result is [3, 5].
        /// </summary>
        protected virtual List<int> IndexesOfName(string name)
        {
            List<int> indexes = new List<int>();
            Dictionary<int, int> existingindexes = new Dictionary<int, int>();
            string sName = formatName(name);
            foreach (string indexName in nameIndexes)
            {
                if (!indexName.EndsWith(HASHCODE_INDEX_SUFFIX))
                {
                    foreach (int index in IndexesOfKey(indexName, sName))
                    {
                        if (!existingindexes.ContainsKey(index))
                        {
                            indexes.Add(index);
                            existingindexes.Add(index, 0);
                        }
                    }
                }
            }
            return indexes;
        }
        /// <summary>
        /// Does the same merge as IndexesOfName over the hash indexes only. The hash is compared as
        /// given, so callers must compute it the way getNameHashCode does, from the formatted name.
        /// </summary>
        protected virtual List<int> IndexesOfHashCode(int hashCode)
        {
            List<int> list = new List<int>();
            Dictionary<int, int> existingindexes = new Dictionary<int, int>();
            foreach (string indexName in nameIndexes)
            {
                if (indexName.EndsWith(HASHCODE_INDEX_SUFFIX))
                {
                    foreach (int index in IndexesOfKey(indexName, hashCode))
                    {
                        if (!existingindexes.ContainsKey(index))
                        {
                            existingindexes.Add(index, 0);
                            list.Add(index);
                        }
                    }
                }
            }
            return list;
        }
        public StringList GetNames() { return GetNames("Name"); }
        /// <summary>
        /// Returns -1 when no hash index holds the value.
        /// </summary>
        public int IndexOf(int hashCode)
        {
            List<int> indexes = IndexesOfHashCode(hashCode);
            if (indexes.Count > 0) return indexes[0];
            else return -1;
        }
        public List<int> IndexesOf(int hashCode) { return IndexesOfHashCode(hashCode); }
        public List<int> IndexesOf(string name) { return IndexesOfName(name); }
        public int IndexOf(string name)
        {
            List<int> list = IndexesOfName(name);
            if (list.Count > 0) return list[0];
            else return -1;
        }
        public bool Contains(string name) { return IndexOf(name) > -1; }
        public bool Contains(int hashCode) { return IndexOf(hashCode) > -1; }
        /// <summary>
        /// Removes every item matched by any plain name index, not just the first.
        /// </summary>
        public void Remove(string name)
        {
            RemoveByIndexes(IndexesOfName(name));
        }
        public void Remove(int hashCode)
        {
            RemoveByIndexes(IndexesOfHashCode(hashCode));
        }
        public T GetByHashCode(int hashCode)
        {
            List<int> list = IndexesOfHashCode(hashCode);
            if (list.Count > 0) return this[list[0]];
            else return default(T);
        }
        /// <summary>
        /// Both constructors create the "Name" index that GetNames and the indexer setter address.
        /// </summary>
        public NamedList() : this(NamedListOptions.None) { }
        public NamedList(NamedListOptions options)
        {
            this.options = options;
            CreateNameIndex("Name", options);
        }
    }
}
