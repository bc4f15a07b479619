using System;
using System.Text;
using System.Collections;
using System.IO;

using homegrown.util;

namespace homegrown.text{
	#region StringList (erbt von CollectionBase)
	/// <summary>
	/// Container-Klasse für Strings
	/// </summary>
	public class StringList:CollectionBase{
		#region Eine Sortierprozedur
		/// <summary>
		/// Reverses the default comparison of the elements, which for strings is culture-aware and
		/// case-sensitive; ascending sort uses a case-insensitive comparer, so the two orders are
		/// not mirror images.
		/// </summary>
		private class ReverseComparer:IComparer
		{
			#region Implementierung der Schnittstelle IComparer
			/// <summary>
			/// IComparer: Die Prozedur vergleicht nur, ob x größer als y ist, und gibt
			/// entsprechend einen Wert als Int zurück.
			/// </summary>
			/// <param name="x">erster Vergleichswert</param>
			/// <param name="y">zweiter Vergleichswert</param>
			/// <returns>Rückgabewert als Integer</returns>
			public int Compare(object x, object y)
			{
				return ((IComparable)y).CompareTo((IComparable)x);
			}
			#endregion
		}
		#endregion

		#region Attributes
		#region MaxCount
		public int MaxCount
		{
			get{return max;}
			set{max=value;}
		}
		private int max = -1;
		#endregion
		#region Unique
		public virtual bool Unique
		{
			get{return unique;}
		}
		private Hashtable uniqueIndex;// contains all added entries
		private bool unique;
		#endregion
		#region CaseSensitive
		public bool CaseSensitive
		{
			get{return caseSensitive;}
			set{caseSensitive=value;}
		}
		private bool caseSensitive = true;
		#endregion
		#endregion

		#region Methods
		#region Add(String)
		/// <summary>
		/// Fügt einen String ans Ende der Liste an
		/// </summary>
		/// <param name="s">anzufügender String</param>
		/// <returns>Index, falls der String eingefügt wurde. Falls die maximale Anzahl erreicht ist oder
		/// die zu einfendenen Werte eindeutig sind, wird -1 zurückgegeben</returns>
		public virtual int Add(string s){
			// -1 means not added: MaxCount reached, or in a unique list an equal entry already
			// exists.
			int result = -1;
			// A MaxCount of zero or below means no limit.
			if((max <= 0 || List.Count < max)){
				if(Unique){
					// A null s throws here in a case-insensitive unique list.
					string t = (caseSensitive)?s:s.ToLower();
					if(!uniqueIndex.Contains(t)){
						result = List.Add(s);
						uniqueIndex.Add(t,
										result);
					}
				}else{
					result = List.Add(s);
				}
			}

			return result;
		}

		#endregion
		#region IndexOf(String)
		/// <summary>
		/// Gibt den Listenindex des gefundenen Strings zurück
		/// </summary>
		/// <param name="s">zu suchender String</param>
		/// <returns>-1, wenn der String nicht in der Liste gefündenen wurde,<br/>
		/// ansonsten der 0-basierte Listenindex</returns>
		public int IndexOf(string s){
			return IndexOf(s, caseSensitive);
		}
		public int IndexOf(string s, bool caseSensitive){
			// The index lookup is used only when the requested case mode matches the list's own;
			// otherwise a linear scan runs.
			if(unique && this.caseSensitive == caseSensitive){
				string sCp = (caseSensitive)?s:s.ToLower();
				if(!uniqueIndex.Contains(sCp)){
					return -1;
				}else{
					// The stored position goes stale if the indexer changes an item, since that
					// path does not update the index.
					return (int)uniqueIndex[sCp];
				}
			}else{
				for(int i=0; i<Count; i++){
					// A null item in the list throws in the linear scan.
					if(caseSensitive?this[i].Equals(s):
									 this[i].ToLower().Equals(s.ToLower())){
						return i;
					}
				}
				return -1;
			}
		}
		#endregion
		#region Method: Sort
		/// <summary>
		/// Sortiert den Inhalt der StringList aufsteigend oder absteigend
		/// </summary>
		/// <param name="descending">wenn true, wird absteigend sortiert</param>
		public virtual void Sort(bool descending)
		{
			/* use ArrayList for sorting */
			ArrayList l = new ArrayList(this);
			if(descending){
				l.Sort(new ReverseComparer());
			}else{
				l.Sort(new CaseInsensitiveComparer());
			}
			// Re-adds through Add, so unique and MaxCount rules apply again and the unique index
			// is rebuilt with new positions.
			Assign(l);
		}
		/// <summary>
		/// der Inhalt wird aufsteigend sortiert
		/// </summary>
		public void Sort()
		{
			Sort(false);
		}
		#endregion
		#region Assign
		/// <summary>
		/// entfernt alle Elementeder Liste und fügt die Elemente einer anderen Liste an
		/// </summary>
		/// <param name="l">eine Instanz von IList, die codes für die Items enthält</param>
		public void Assign(IList l)
		{
			Clear();
			for(int i=0; i<l.Count; i++){
				// Each item's ToString is stored, so null items throw.
				Add(l[i].ToString());
			}
		}
		/// <summary>
		/// fügt die Elemente einer anderen Liste an
		/// </summary>
		/// <param name="l">eine Instanz von StringList, die dieselben Items enthält</param>
		public void AddList(StringList l)
		{
			for(int i=0; i<l.Count; i++){
				Add(l[i].ToString());
			}
		}
		#endregion


		#region Contains
		/// <summary>
		/// Gibt die Eigenschaft zurück, ob ein bestimmter String in der StringList enthalten ist
		/// </summary>
		/// <param name="s">zu suchender String</param>
		/// <returns>falls der String vorhanden ist, wird true zurückgegeben</returns>
		public bool Contains(string s)
		{
			return(IndexOf(s)>-1);
		}
		#endregion

		#region Methoden zum Setzen und Auslesen einzelner Elemente
		/// <summary>
		/// Indexer, liefert den String des angegebenen Index
		/// </summary>
		public string this[int index]{
			get{return (string)List[index];}
			set{List[index]=value;}
		}
		#endregion
		#endregion Methods

		#region Constructors
		#region StringList()
		/// <summary>
		/// Erzeugt ein leere StringList-Instanz
		/// </summary>
		public StringList()
		{
		}
		#endregion
		#region StringList (string[])
		#region StringList (bool unique, string[] s, bool caseSensitive)
		/// <summary>
		/// Erzeugt eine StringList anhand eines übergebenen Stringarrays
		/// und der angebenen Unique-Eigenschaft
		/// </summary>
		/// <param name="unique">falls true, kann jeder String in der StringList nur einmal<br/>
		/// vorkommen</param>
		/// <param name="s">Initialisierung mit diesem Stringarray; null wenn die StringList leer sein soll</param>
		/// <param name="caseSensitive">Gibt Auskunft, ob Gro- und Kleinschreibung beachtet wird</param>
		public StringList(bool unique, string[] s, bool caseSensitive)
		{
			this.unique = unique;
			this.caseSensitive = caseSensitive;
			if(this.unique){
				uniqueIndex = new Hashtable();
			}

			AddStringArray(s);
		}
		/// <summary>
		/// Erzeugt eine Liste anhand der Unique-Eigenschaft. Übergebene Arraywerte werden ignoriert.
		/// </summary>
		/// <param name="unique">falls true, kann jeder String in der StringList nur einmal<br/>
		/// vorkommen</param>
		/// <param name="caseSensitive">Gibt Auskunft, ob Gro- und Kleinschreibung beachtet wird</param>
		public StringList(bool unique, bool caseSensitive)
			:this(unique, null, caseSensitive){
		}
		#endregion
		/// <summary>
		/// Erzeugt eine Liste anhand der Unique-Eigenschaft. Übergebene Arraywerte werden ignoriert.
		/// </summary>
		/// <param name="unique">falls true, kann jeder String in der StringList nur einmal<br/>
		/// vorkommen</param>
		public StringList(bool unique)
			:this(unique, true){
		}
		#endregion
		#region StringList (bool)
		/// <summary>
		/// Erzeugt eine StringList anhand eines übergebenen Stringarrays
		/// und der angebenen Unique-Eigenschaft
		/// </summary>
		/// <param name="unique">falls true, kann jeder String in der StringList nur einmal<br/>
		/// vorkommen</param>
		/// <param name="s">Initialisierung mit diesem Stringarray; null wenn die StringList leer sein soll</param>
		public StringList(bool unique, params string[] s)
			:this(unique, s, true)
		{
		}
		#endregion

		#region StringList (string[])
		/// <summary>
		/// Erzeugt eine StringList anhand eines übergebenen Stringarrays,<br/>
		/// die Indexierungsmöglichkeit in der Liste mit dem Parameter unique<br/>
		/// wird ausgemacht. Diese Liste ist nicht indexierbar wenn der Wert false ist
		/// </summary>
		/// <param name="s">Initialisierung mit diesem Stringarray; null wenn die StringList leer sein soll</param>
		public StringList(string[] s)
			:this(false, s)
		{
		}
		#endregion
		#region StringList (string, string, bool)
		/// <summary>
		/// Erzeugt eine StringList anhand eines für die Füllung initialisierten Strings<br/>
		/// und die Werte im Array werden mit dem übergebenen Trennzeichen separiert
		/// </summary>
		/// <param name="s">Initialisierung mit diesem String; null wenn die StringList leer sein soll</param>
		/// <param name="separator">Zeichenkette, mit der die einzelnen String-Teile separiert werden</param>
		/// <param name="unique">falls true, kann jeder String in der StringList nur einmal<br/>
		/// vorkommen</param>
		/// <param name="caseSensitive">Gibt Auskunft, ob Gro- und Kleinschreibung beachtet wird</param>
		public StringList(string s, string separator, bool unique, bool caseSensitive)
			:this(unique, caseSensitive)
		{
			this.Parse(s, separator);
		}
		public StringList(string s, string separator, bool unique)
			:this(s, separator, unique, true)
		{
		}
		public StringList(string s, string separator)
			:this(s, separator, false)
		{
		}
		public StringList(IEnumerable en)
			:this(false, true){
			if(en != null){
				foreach(object o in en){
					Add(o.ToString());
				}
			}
		}
		#endregion
		#endregion
		#region AddStringArray
		/// <summary>
		/// Fügt einen String-Array an die Liste an
		/// </summary>
		/// <param name="s">hinzuzufügender Array</param>
		public void AddStringArray(string[] s)
		{
			if(s != null){
				for(int i=0; i<s.Length; i++){
					Add(s[i]);
				}
			}
		}
		#endregion
		#region StringArray
		/// <summary>
		/// Weist der StringList einen neuen StringArray zu
		/// </summary>
		/// <param name="s">zuzuweisender Array</param>
		public void SetStringArray(string[] s)
		{
			Clear();
			AddStringArray(s);
		}
		#endregion

		#region Destructors
		#region Clear
		/// <summary>
		/// Löscht den Liste und die uniqueIndex-Hashtable, falls diese existiert
		/// </summary>
		public void Clear()
		{
			base.Clear();
			if(uniqueIndex != null){
				uniqueIndex.Clear();
			}
		}
		#endregion
		#endregion

		#region ToString
		/// <summary>
		/// Gibt eine konkatenierte Zeichenkette für einen Teil der Liste<br/>
		/// zurück, die jeden String der Liste mit prefix und suffix versieht und<br/>
		/// mit separator von einander separiert
		/// </summary>
		/// <param name="prefix">Ein Prefix, das jedem String in der Liste vorangestellt wird</param>
		/// <param name="suffix">Ein Suffix, das jedem String in der Liste im Anschluss angehangen wird</param>
		/// <param name="separator">Ein Separator, das zwischen zwei</param>
		/// <param name="start">Index des Start-Elements</param>
		/// <param name="count">Anzahl der zurückzugebenden Elemente</param>
		/// <returns></returns>
		public string ToString(string prefix, string suffix, string separator, int start, int count)
		{
			System.Text.StringBuilder sb = new StringBuilder();
			// Stops at the list end, so a count past the end is cut off; a start at or past the
			// end gives an empty string.
			for(int i=start; i<start+count && i<Count; i++){
				if(i>start){
					sb.Append(separator);
				}
				// Prefix and suffix are added around each item, separator only between items, e.g.
				// "[a],[b]".
				if(!StringUtil.IsEmpty(prefix)){
					sb.Append(prefix);
				}
				sb.Append(this[i]);
				if(!StringUtil.IsEmpty(suffix)){
					sb.Append(suffix);
				}
			}
			return sb.ToString();
		}
		/// <summary>
		/// Gibt eine konkatenierte Zeichenkette für einen Teil der Liste<br/>
		/// zurück, die jeden String der Liste mit Separator separiert
		/// </summary>
		/// <param name="separator">Ein Separator, das zwischen zwei</param>
		/// <param name="start">Index des Start-Elements</param>
		/// <param name="count">Anzahl der zurückzugebenden Elemente</param>
		/// <returns></returns>
		public string ToString(string separator, int start, int count){
			return ToString(null, null, separator, start, count);
		}
		/// <summary>
		/// Gibt eine konkatenierte Zeichenkette für einen Teil der Liste<br/>
		/// zurück, die jeden String der Liste mit prefix und suffix versieht und<br/>
		/// mit separator von einander separiert
		/// </summary>
		/// <param name="prefix">Ein Prefix, das jedem String in der Liste vorangestellt wird</param>
		/// <param name="suffix">Ein Suffix, das jedem String in der Liste im Anschluss angehangen wird</param>
		/// <param name="separator">Ein Separator, das zwischen zwei</param>
		/// <param name="start">Index des Start-Elements</param>
		/// <returns></returns>
		public string ToString(string prefix, string suffix, string separator, int start){
			return ToString(prefix, suffix, separator, start, List.Count-start);
		}
		/// <summary>
		/// Gibt eine konkatenierte Zeichenkette für einen Teil der Liste<br/>
		/// zurück, die jeden String der Liste mit Separator separiert
		/// </summary>
		/// <param name="separator">Ein Separator, das zwischen zwei</param>
		/// <param name="start">Index des Start-Elements</param>
		/// <returns></returns>
		public string ToString(string separator, int start){
			return ToString(null, null, separator, start);
		}
		/// <summary>
		/// Gibt eine konkatenierte Zeichenkette für die Liste<br/>
		/// zurück, die jeden String der Liste mit prefix und suffix versieht und<br/>
		/// mit separator von einander separiert
		/// </summary>
		/// <param name="prefix">Ein Prefix, das jedem String in der Liste vorangestellt wird</param>
		/// <param name="suffix">Ein Suffix, das jedem String in der Liste im Anschluss angehangen wird</param>
		/// <param name="separator">Ein Separator, das zwischen zwei</param>
		/// <returns></returns>
		public string ToString(string prefix, string suffix, string separator){
			return ToString(prefix, suffix, separator, 0, List.Count);
		}
		/// <summary>
		/// Gibt eine konkatenierte Zeichenkette für die Liste<br/>
		/// zurück, die jeden String der Liste mit Separator separiert
		/// </summary>
		/// <param name="separator">Ein Separator, das zwischen zwei</param>
		/// <returns></returns>
		public string ToString(string separator){
			return ToString(separator, 0, List.Count);
		}

		#endregion

		#region Parse
		/// <summary>
		/// Nimmt einen String entgegen, der die Aufzählung von String-Werten durch separator<br/>
		/// enthält und legt jeden dieser Teile in der Content-Variablen ab. Der
		/// Value-Wert wird vorher gelöscht.
		/// </summary>
		/// <param name="s">der String, der die Wert-Aufzählung enthält</param>
		/// <param name="separator">der Separator, mit dem die Werte voneinander getrennt sind</param>
		public void Parse(string s, string separator)
		{
			// Each character of separator splits on its own; "; " splits on both ';' and ' ', not
			// the two-character sequence.
			char[] c = separator.ToCharArray();
			string[] items = s.Split(c);
			// Clearing comes after Split so a null s throws before the list is emptied.
			Clear();
			for(int i=0; i<items.GetLength(0); i++){
				// Empty parts are dropped, so "a;;b" gives two items and positions after an empty
				// field shift.
				if(!StringUtil.IsEmpty(items[i])){
					Add(items[i]);
				}
			}
		}
		#endregion

		#region ToStringArray
		/// <summary>
		/// Gibt den StringArray als String-Array zurück
		/// </summary>
		/// <returns></returns>
		public string[] ToStringArray()
		{
			return ToStringArray(0, Count);
		}
		/// <summary>
		/// Liefert start..start+count-1 als Stringarray
		/// </summary>
		/// <param name="start">Index des Start-Elements</param>
		/// <param name="count">Anzahl der zu liefernden Elemente</param>
		/// <returns>Sub-Stringarray</returns>
		public string[] ToStringArray(int start, int count)
		{
			// No bounds check: a range past the end throws from the indexer.
			string[] result = new string[count];
			for(int i=start; i<(start+count); i++){
				result[i-start] = this[i];
			}
			return result;
		}
		#endregion

		#region RebuildUniqueIndex
		/// <summary>
		/// Positions are stored for every item, so it must be called after any change that shifts
		/// items; a duplicate keeps its last position.
		/// </summary>
		protected void RebuildUniqueIndex()
		{
			if(Unique){
				uniqueIndex.Clear();
				for(int i=0; i<Count; i++){
					if(this[i] != null){
						uniqueIndex[caseSensitive?this[i]:this[i].ToLower()] = i;
					}
				}
			}
		}
		#endregion


		#region Remove
		/// <summary>
		/// Entfernt das Element bei einem Index. Die äußeren Grenzen werden automatisch<br/>
		/// geprüft.
		/// </summary>
		/// <param name="index"></param>
		public virtual void RemoveAt(int index){
			List.RemoveAt(index);
			RebuildUniqueIndex();
		}

		/// <summary>
		/// Entfernt den entsprechenden String aus der Liste
		/// </summary>
		/// <param name="s">The string to remove from the list</param>
		/// <param name="caseSensitive">Gibt Auskunft, ob Gro- und Kleinschreibung beachtet wird</param>
		public virtual void Remove(string s, bool caseSensitive){
			int i = IndexOf(s, caseSensitive);
			if(i > -1 && i < List.Count){
				RemoveAt(i);
			}
		}
		public virtual void Remove(string s){
			Remove(s, true);
		}
		#endregion

		#region Divide
		/// <summary>
		/// Teilt die Stringliste in die angebene Anzahl etwa gleich langer Abschnitte auf.<br/>
		/// Der Inhalt der Liste wird dabei nicht geändert.<br/>
		/// Dies ist bei der Verteilung von Wertemengen und unabhängigen Verarbeitung auf
		/// verschiedenen Prozessen sehr nützlich.
		/// </summary>
		/// <param name="count">Anzahl der aufzuteilenden Abschnitten</param>
		/// <returns>StringList-Array mit den aufgeteilten Abschnitten</returns>
		public StringList[] Divide(int count)
		{
			// Computes ceil(Count / count) as the number of parts, each holding count items; 10
			// items with count 3 gives 4 parts of 3,3,3,1. count is the part size here, not the
			// number of parts. A count of zero throws.
			double exactPartCount = Convert.ToDouble(Count)/Convert.ToDouble(count);
			int partCount = Count/count;
			if(exactPartCount > partCount){
				partCount++;
			}

			StringList[] result = new StringList[partCount];

			for(int i=0; i<result.GetLength(0); i++){
				result[i] = new StringList();
			}

			int current = 0;
			for(int i=0; i<Count; i++){
				if(i - current*count >= count){
					current++;
				}
				result[current].Add(this[i]);
			}
			return result;
		}
		#endregion

		#region Load, Save
		public void Save(Stream stream, Encoding encoding)
		{
			// The writer is flushed but not closed, so the stream stays open for the caller.
			StreamWriter sw = new StreamWriter(stream, encoding);
			for(int i=0; i<Count; i++){
				sw.WriteLine(this[i]);
			}
			sw.Flush();
		}
		public void Save(Stream stream)
		{
			Save(stream, System.Text.Encoding.UTF8);
		}
		public void Load(Stream stream, Encoding encoding)
		{
			StreamReader sr = new StreamReader(stream, encoding);
			string l;
			while((l=sr.ReadLine())!=null){
				Add(l);
			}
			// Closing the reader also closes the passed stream.
			sr.Close();
		}
		public void Load(Stream stream)
		{
			Load(stream, System.Text.Encoding.UTF8);
		}
		#endregion

		public virtual int Insert(int index, string s)
		{
			// The duplicate check is case-sensitive on the list itself, independent of
			// CaseSensitive.
			if((!Unique || !List.Contains(s)) && (max <=0 || List.Count < max)){
				List.Insert(index, s);
				RebuildUniqueIndex();
				return index;
			}else{
				return -1;
			}
		}
	}
	#endregion

	/// <summary>
	/// Special stringlist sub-class which interprets all items in a map of values
	/// which is separated by the given field separator
	/// </summary>
	public class NamedStringList:StringList
	{
		/// <summary>
		/// Maps a hash of each name to its position; a matched position is then confirmed by a
		/// prefix check on the stored item.
		/// </summary>
		private Hashtable nameIndex = new Hashtable();

		#region Indexer
		private string fieldSeparator = "=";
		#region this[string]
		/// <summary>
		/// Fetches an item by the given name
		/// </summary>
		public string this[string name] {
			get {
				// The value is everything after the first separator: "a=b=c" gives "b=c", and
				// "a==b" gives "=b".
				string item = this[IndexOfName(name)];
				return item.Substring(item.IndexOf(fieldSeparator) + fieldSeparator.Length);
			}
			set {
				int l = IndexOfName(name);
				StringList nv = new StringList(this[l], fieldSeparator);
				System.Text.StringBuilder s = new StringBuilder();
				// An unknown name gives index -1 and the indexer throws.
				s.Append(nv[0]);
				s.Append(fieldSeparator);
				s.Append(value);
				this[l] = s.ToString();
			}
		}
		#endregion
		#endregion

		#region GetName
		/// <summary>
		/// Fetches the name of an item by the given index
		/// </summary>
		/// <param name="index">index of the item from which the name should be returned</param>
		/// <returns>the name of the item or null if index is bigger than the list size</returns>
		public string GetName (int index)
		{
			StringList nv = new StringList(this[index], fieldSeparator);
			if(nv.Count > 0){
				return nv[0];
			}else{
				return null;
			}
		}
		#endregion

		#region Add overrides
		#region Add(string)
		/// <summary>
		/// Add a new item to the StringList - the string will be separated by the field separator
		/// in the name und value part.
		/// </summary>
		public override int Add(string s)
		{
			StringList nv = new StringList(s, fieldSeparator);
			if(nv.Count >= 2){
				// Needs at least a name and a non-empty value; "a=" and "a" are rejected with -1.
				return Add(nv[0], s.Substring(s.IndexOf(fieldSeparator) + fieldSeparator.Length));
			}else{
				return -1;
			}
		}
		#endregion
		#region Add(string, string)
		/// <summary>
		/// Adds a new item to the StringList - name and value will be separated by the
		/// given field separator in the end.
		/// </summary>
		public int Add(string name, string value)
		{
			if(IndexOfName(name) == -1){
				int result = base.Add(name+fieldSeparator+value);
				// Added only here and in RebuildIndex; base methods that shift items without
				// calling RebuildIndex leave positions stale.
				nameIndex.Add(StringUtil.Get11Hashcode(name), result);
				return result;
			}
			return -1;
		}
		#endregion
		#endregion Add overrides

		#region Sort
		/// <summary>
		/// Sorts the list ascending or descending
		/// </summary>
		public override void Sort(bool descending)
		{
			base.Sort (descending);
			RebuildIndex();
		}

		/// <summary>
		/// Retrieve the internal name indexing of NamedStringList.
		/// The name indexing generated by RebuildIndex needs some time and will be accessed
		/// when the named property access will be performed.
		/// </summary>
		protected virtual void RebuildIndex()
		{
			// Add throws if two names give the same hash.
			nameIndex.Clear();
			for(int i=0; i<Count; i++){
				StringList nv = new StringList(this[i], fieldSeparator);
				if(nv.Count > 0){
					nameIndex.Add(StringUtil.Get11Hashcode(nv[0]), i);
				}
			}
		}
		#endregion

		#region IndexOfName
		/// <summary>
		/// Retrieves the index of the item with the given name
		/// </summary>
		/// <returns>returns the index of the item with the given name, -1 if the item with
		/// this name does not exist</returns>
		public int IndexOfName (string name)
		{
			int index = -1;
			if(nameIndex.ContainsKey(StringUtil.Get11Hashcode(name))){
				index = (int)nameIndex[StringUtil.Get11Hashcode(name)];
			}
			// StartsWith, not an equality test: name "ab" also matches a stored "abc=1" that
			// shares the hash. Culture-sensitive comparison applies.
			if(index > -1 && this[index].StartsWith(name)){
				return index;
			}else{
				return -1;
			}
		}
		/// <summary>
		/// Retrieves whether a field with the given name does exist or not
		/// </summary>
		/// <returns>true if a field with the given name is present</returns>
		public bool ContainsName(string name)
		{
			// Checks only the hash, without the prefix test done by IndexOfName.
			return nameIndex.ContainsKey(StringUtil.Get11Hashcode(name));
		}
		#endregion


		#region Insert overrides
		/// <summary>
		/// Inserts a new item to the item list. It will be split by the field separator
		/// into a name and a value
		/// </summary>
		/// <param name="index">The index at which the new item should be inserted.</param>
		/// <param name="s">The value string of the item to insert.</param>
		/// <returns>the index at which the item was inserted or -1 if the same
		/// field name was already present</returns>
		public override int Insert(int index, string s)
		{
			StringList nv = new StringList(s, fieldSeparator);
			if(nv.Count >= 2){
				return Insert(index, nv[0], s.Substring(s.IndexOf(fieldSeparator) + fieldSeparator.Length));
			}else{
				return -1;
			}
		}
		/// <summary>
		/// Inserts a new item to the item list with the given name and value
		/// </summary>
		/// <param name="index">The index at which the new item should be inserted.</param>
		/// <param name="name">The name of this field</param>
		/// <param name="value">The value of this field</param>
		/// <returns>the index at which the item was inserted or -1 if the same
		/// field name was already present</returns>
		public int Insert(int index, string name, string value)
		{
			if(IndexOfName(name) == -1){
				int i = base.Insert(index, name+fieldSeparator+value);
				RebuildIndex();
				return i;
			}else{
				return -1;
			}
		}
		#endregion Insert overrides

		#region Remove Methods
		#region Remove (overrides the base RemoveAt, which Remove calls)
		/// <summary>
		/// Removes an item from the list and rebuilds the list index
		/// </summary>
		public override void RemoveAt(int index)
		{
			StringList nv = new StringList(this[index], fieldSeparator);
			// Removing a hash shared by another name removes that name's entry too until the
			// rebuild below.
			nameIndex.Remove(StringUtil.Get11Hashcode(nv[0]));
			base.RemoveAt(index);
			RebuildIndex();
		}
		#endregion
		#endregion Remove Methods

		#region Assign
		/// <summary>
		/// Clears the list and interprets all items in the given dictionary as a name and value
		/// pair which will be added to the end of the list.
		/// </summary>
		public void Assign(IDictionary dict)
		{
			IDictionaryEnumerator de = dict.GetEnumerator();

			// Clear runs only if the list has items, so OnClearComplete does not fire on an empty
			// list.
			de.Reset();
			if(Count > 0){
				Clear();
			}
			while(de.MoveNext()){
				// Duplicate names are skipped because Add returns -1 for a known name.
				Add(de.Key.ToString(), de.Value.ToString());
			}
		}
		#endregion

		#region Contructors
		#region NamedStringList()
		/// <summary>
		/// The members of a NamedStringList MUST BE unique ALWAYS!!!
		/// </summary>
		public NamedStringList()
			:base(true){}
		public NamedStringList(StringList sl)
			:base(true){
			// Resolves to the IList overload from StringList, which calls the virtual Add with
			// each item, so items without a separator are dropped.
			Assign(sl);
		}
		/// <summary>
		/// Constructor which create a new NamedStringList and interprets the given dictionary
		/// of name and value pairs
		/// </summary>
		public NamedStringList(IDictionary dict)
			:base(true){
			Assign(dict);
		}
		#endregion
		#endregion Constructors

		#region OnClear (to erase index on clear too)
		/// <summary>
		/// clears the name index hashtable
		/// </summary>
		protected override void OnClearComplete()
		{
			// Keeps the name index empty whenever the list is cleared, including through Assign
			// and Parse.
			base.OnClearComplete ();
			nameIndex.Clear();
		}
		#endregion
	}
}
