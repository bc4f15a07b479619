/*
 * Indexed list of update applications, searchable by application key or by name through two
 * indexes that the constructor creates. GetKey tells the base list which property feeds each
 * index. The position lookups return the first matching index, or -1 when nothing matches.
 */
using System.Collections.Generic;
using sylevo.update;
using homegrown;

namespace sylevo.bookmaker5.BM5Launcher
{
    public class UpdateApplicationList<T>:IndexedList<T>
        where T:UpdateApplication
    {
        protected override object GetKey(string indexName, T item)
        {
            if (indexName == "name")
            {
                return item.Name;
            }
            // Any index name other than "name", including "key", falls back to ApplicationKey.
            return item.ApplicationKey;
        }

        public T this[string key]
        {
            get
            {
                return GetItemByKey("key", key);
            }   
        }

        public T GetByName(string name)
        {
            return GetItemByKey("name", name);
        }

        public int IndexOfName(string name)
        {
            List<int> indexes = IndexesOfKey("name", name);
            if (indexes.Count > 0)
            {
                // With several matches, only the first position is returned.
                return indexes[0];
            }
            return -1;
        }

        public int IndexOf(string key)
        {
            List<int> indexes = IndexesOfKey("key", key);
            if(indexes.Count>0)
            {
                return indexes[0];
            }
            return -1;
        }

        public UpdateApplicationList()
        {
            CreateListIndex("key", true);
            CreateListIndex("name", true);
        }
    }
}
