using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Globalization;
using homegrown.util;
using homegrown.xml;
using homegrown.server;

namespace homegrown.globalization
{
	public class Translator
	{
		/// <summary>
		/// This is a fixed culture; it does not depend on the current culture.
		/// </summary>
		public static readonly CultureInfo LatinCulture = new CultureInfo("de-DE");

		private TranslationList translations = new TranslationList();
		
		private Hashtable assemblies = new Hashtable();
		protected Hashtable externals = new Hashtable();

		protected static Translator translator = new Translator();

		private static Hashtable translators = new Hashtable();
		
		public static Translator Instance
		{
			get
			{
				return translator;
			}
		}
		
		private string currentLanguage=null;
		
		private string defaultLanguage="en";
		private string systemLanguage="en";
		public Translator()
		{
			// Takes the first two letters of the current culture name. An invariant culture with
			// an empty name keeps the "en" default.
			string cultureName = CultureInfo.CurrentCulture.Name;
			if(cultureName.Length >= 2) systemLanguage = cultureName.Substring(0, 2).ToLower();
		}

		public static string CurrentLanguage
		{
			get
			{
				return translator.GetCurrentLanguage();
			}
			set
			{
				translator.SetCurrentLanguage(value);
			}
		}

		public static string DefaultLanguage
		{
			get
			{
				return translator.defaultLanguage;
			}
			set
			{
				translator.defaultLanguage = value;
			}
		}

		public static void RegisterType(Type t)
		{
			translator.Register(t);
		}

		public static void RegisterType(Assembly a)
		{
			translator.Register(a);
		}
		
		public static string GetValue(Type t, int id)
		{
			return translator.GetTranslatedValue(t, id);
		}

		public static string GetValue(Type t, string lang, int id)
		{
			if(StringUtil.IsEmpty(lang)) return translator.GetTranslatedValue(t, id);
			else return translator.GetTranslatedValue(t, lang, id);
		}

		public static string GetValue(Type t, IUser u, int id)
		{
			return GetValue(t, u==null?null:u.Language, id);
		}

		public static string GetValue(string externalKey, string lang, int id)
		{
			return translator.GetTranslatedValue(externalKey, lang, id);
		}

		public static string GetValue(string externalKey, IUser user, int id)
		{
			return translator.GetTranslatedValue(externalKey, user.Language, id);
		}

		public static string GetValue(Type t, string id)
		{
			return translator.GetTranslatedValue(t, id);
		}

		public static string GetValue(Type t, string lang, string id)
		{
			if(StringUtil.IsEmpty(lang)) return translator.GetTranslatedValue(t, id);
			else return translator.GetTranslatedValue(t, lang, id);
		}

		public static string GetValue(Type t, IUser u, string id)
		{
			return GetValue(t, u==null?null:u.Language, id);
		}

		public static string GetValue(string externalKey, string lang, string id)
		{
			return translator.GetTranslatedValue(externalKey, lang, id);
		}

		public static string GetValue(string externalKey, IUser user, string id)
		{
			return translator.GetTranslatedValue(externalKey, user.Language, id);
		}

		public static void SetValue(string externalKey, string lang, int id, string value)
		{
			translator.setTranslatedValue(externalKey, lang, id.ToString(CultureInfo.InvariantCulture), value);
		}
		
		public static void SetValue(string externalKey, string lang, string id, string value)
		{
			translator.setTranslatedValue(externalKey, lang, id, value);
		}
		
		
		public static string GetValue(Type t, int id, bool includeID)
		{
			return translator.GetTranslatedValue(t, id, includeID);
		}

		public static string GetValue(Type t, string lang, int id, bool includeID)
		{
			if(StringUtil.IsEmpty(lang)) return translator.GetTranslatedValue(t, id, includeID);
			else return translator.GetTranslatedValue(t, lang, id, includeID);
		}

		public static string GetValue(Type t, IUser u, int id, bool includeID)
		{
			return GetValue(t, u==null?null:u.Language, id, includeID);
		}

		public static string GetValue(string externalKey, string lang, int id, bool includeID)
		{
			return translator.GetTranslatedValue(externalKey, lang, id, includeID);
		}

		public static string GetValue(string externalKey, IUser user, int id, bool includeID)
		{
			return translator.GetTranslatedValue(externalKey, user.Language, id, includeID);
		}

		public static Translation GetTranslationInstance(string externalKey, string lang)
		{
			return translator.GetTranslation(externalKey, lang);
		}
		public static TranslationList GetTranslationListInstance(string externalKey)
		{
			return translator.GetTranslationList(translator.externals, externalKey);
		}
		public static Translation GetTranslationInstance(Assembly assembly, string lang)
		{
			return translator.GetTranslation(assembly, lang);
		}		
		public static Document GetTranslationDocument(string externalKey, string lang)
		{
			Translation lt = GetTranslationInstance(externalKey,lang);
			if(lt==null) return null;
			return lt.XmlDoc;
		}

		public static Document GetTranslationDocument(Assembly assembly, string lang)
		{
			Translation lt = GetTranslationInstance(assembly, lang);
			if(lt==null) return null;
			return lt.XmlDoc;
		}


		public static void LoadExternalResource(Stream resourceStream, string resourceName,string language)
		{
			translator.AddExternalResource(resourceStream, resourceName, language);
		}

		public static void LoadExternalFile(string resourcePath, string resourceName)
		{
			translator.LoadExternalResource(resourcePath, resourceName);
		}
		
		public static void ReplaceExternalFile(string resourcePath, string resourceName)
		{
			translator.ReplaceExternalResource(resourcePath, resourceName);
		}


		public event ExternalFileDelegate ExternalFileChanged;
		public event ExternalFileDelegate ExternalFileAdded;

		public string GetCurrentLanguage()
		{
			return this.currentLanguage;
		}
		
		public void SetCurrentLanguage(string v)
		{
			this.currentLanguage = v;
		}

		public void Register(Type t)
		{
			Register(t.Assembly);
		}
		
		public void ReplaceExternalResource(string resourcePath, string resourceName)
		{
			// Every file whose name starts with resourceName counts. The list is swapped in only
			// if any loaded, so an empty folder leaves the old translations in place.
			string[] names = Directory.GetFiles(resourcePath, string.Format("{0}*.lang", resourceName));
			TranslationList tl = new TranslationList();
			bool loaded = false;
			foreach(string name in names)
			{
				try
				{
					tl.Add(new Translation(resourceName, Document.LoadFile(name)));
					loaded = true;
				}
				catch(IOException)
				{
					// I/O errors are rethrown so that a locked or missing file does not
					// half-replace the set; parse errors just skip that file.
					throw;
				}
				catch(Exception)
				{
				}
			}
			if(loaded) 
			{
				lock(externals.SyncRoot) externals[resourceName.ToLower()] = tl;
				
				if(ExternalFileChanged!=null)
				{
					ExternalFileChanged(resourceName.ToLower());
				}
			}
		}

		public void AddExternalResource(Stream resourceStream, string resourceName, string language)
		{
			string key = resourceName.ToLower();
			TranslationList tl=null;
			// This method does not take externals.SyncRoot, unlike Replace and Remove.
			if(!externals.Contains(key))
			{
				tl = new TranslationList();
				externals[resourceName.ToLower()] = tl;
			}
			else
				tl = (TranslationList)externals[key];
			foreach(Translation check in tl)
			{
				// Language is compared case-sensitively here, though TranslationList lookups
				// ignore case.
				if(check.Language == language)
				{
					check.LoadXml(Document.LoadStream(resourceStream));
					return;
				}
			}
			tl.Add(new Translation(resourceName, Document.LoadStream(resourceStream)));
		}

		public void LoadExternalResource(string resourcePath, string resourceName)
		{
			// Loads only the first time; later calls for the same name do nothing, even if the
			// files changed. Use ReplaceExternalResource to reload.
			if(!externals.Contains(resourceName.ToLower()))
			{
				string[] names = Directory.GetFiles(resourcePath, string.Format("{0}*.lang", resourceName));
				TranslationList tl = new TranslationList();
				foreach(string name in names)
				{
					try
					{
						tl.Add(new Translation(resourceName, Document.LoadFile(name)));
					}
					catch(Exception)
					{
					}
				}
				if(names.Length > 0) 
				{
					lock(externals.SyncRoot) externals.Add(resourceName.ToLower(), tl);
					
					if(ExternalFileAdded!=null)
					{
						ExternalFileAdded(resourceName.ToLower());
					}
				}
			}
		}

		public void RemoveExternalResource(string resourceName,string lang)
		{
			resourceName = resourceName.ToLower();
			lock(externals.SyncRoot)
			{
				if(!externals.ContainsKey(resourceName)) 
					return;
				var list = (TranslationList)externals[resourceName];
				list.Remove(lang);
			}
		}
		
		public void Register(Assembly a)
		{
			// Assemblies are keyed by their lowercase Location. Assemblies loaded from bytes have
			// an empty Location, so they all share one entry.
			if(!assemblies.Contains(a.Location.ToLower()))
			{
				TranslationList tl = new TranslationList();
				string[] resources = a.GetManifestResourceNames();
				foreach(string name in resources)
				{
					if(name.EndsWith(".lang"))
					{
						try
						{
							Document d = Document.LoadStream(a.GetManifestResourceStream(name));
							Translation lt = new Translation(a.Location, d);
							tl.Add(lt);
						}
						catch(Exception)
						{
						}
					}
				}
				assemblies.Add(a.Location.ToLower(), tl);
			}
		}

		public void Override(Assembly a, TranslationList overrideTranslations)
		{
			string key = a.Location.ToLower();
			if(!assemblies.Contains(key)) return;
			
			TranslationList list = (TranslationList)assemblies[key];
			Translation target;
			foreach(Translation translation in overrideTranslations)
			{
				// If the assembly has no translation for the override's language, that override
				// is skipped.
				target = list[translation.Language];
				if(target!=null) target.Override(translation);
			}
		}
		
		private TranslationList GetTranslationList(Hashtable indexMap, string key)
		{
			if(!indexMap.Contains(key.ToLower())) return null;
			return (TranslationList)indexMap[key.ToLower()];
		}

		public Translation GetTranslation(string key, string lang)
		{
			return getTranslation(externals, key, lang);
		}

		public Translation GetTranslation(Assembly assembly, string lang)
		{
			return getTranslation(assemblies, assembly.Location, lang);
		}

		/// <summary>
		/// Fallback order is the requested language, then the current, default and system
		/// languages. It returns null only when none of them is present.
		/// </summary>
		private Translation getTranslation(Hashtable indexMap, string key, string lang)
		{
			TranslationList tl = GetTranslationList(indexMap, key);
			if(tl!=null)
			{
				Translation translation = lang==null?null:tl[lang];
				// A null lang goes straight to the fallbacks.
				if(translation==null&&this.currentLanguage!=null) translation = tl[this.currentLanguage];
				if(translation==null) translation = tl[this.defaultLanguage];
				if(translation==null) translation = tl[this.systemLanguage];
				return translation;
			}
			return null;
		}
		
		private string getTranslatedValue(Hashtable indexMap, string key, string lang, string id)
		{
			Translation lt = getTranslation(indexMap, key, lang);
			if(lt!=null)
			{
				return lt.GetValue(id);
			}
			return String.Empty;
		}
		
		private string getTranslatedValue(Hashtable indexMap, string key, string lang, int id, bool includeID)
		{
			Translation lt = getTranslation(indexMap, key, lang);
			if(lt!=null)
			{
				return lt.GetValue(id, includeID);
			}
			return String.Empty;
		}

		private void setTranslatedValue(string externalKey, string lang, string id, string value)
		{
			setTranslatedValue(this.externals, externalKey, lang, id, value);
		}

		private void setTranslatedValue(Hashtable indexMap, string key, string lang, string id, string value)
		{
			// Only the language asked for is changed; one that is not loaded is left alone. A null
			// lang still goes to the fallbacks, as in getTranslation.
			TranslationList tl = GetTranslationList(indexMap, key);
			Translation lt = lang==null?getTranslation(indexMap, key, lang):tl==null?null:tl[lang];
			if(lt!=null)
			{
				lt.SetValue(id, value);
			}
		}
		
		
		//OVERLOADS1
		public string GetTranslatedValue(string externalKey, string lang, int id)
		{
			return getTranslatedValue(this.externals, externalKey, lang, id.ToString(CultureInfo.InvariantCulture));
		}

		public string GetTranslatedValue(Assembly a, string lang, int id)
		{
			return getTranslatedValue(this.assemblies, a.Location, lang, id.ToString(CultureInfo.InvariantCulture));
		}

		public string GetTranslatedValue(Assembly a, int id)
		{
			// An empty current language falls back to the default language before lookup;
			// getTranslation still falls back further.
			return GetTranslatedValue(a, StringUtil.IsEmpty(this.currentLanguage)?this.defaultLanguage:this.currentLanguage, id);
		}

		public string GetTranslatedValue(Type t, int id)
		{
			return GetTranslatedValue(t.Assembly, id);
		}
		
		public string GetTranslatedValue(Type t, string lang, int id)
		{
			return GetTranslatedValue(t.Assembly, lang, id);
		}

		// OVERLOADS 2
		public string GetTranslatedValue(string externalKey, string lang, int id, bool includeID)
		{
			return getTranslatedValue(this.externals, externalKey, lang, id, includeID);
		}

		public string GetTranslatedValue(Assembly a, string lang, int id, bool includeID)
		{
			return getTranslatedValue(this.assemblies, a.Location, lang, id, includeID);
		}

		public string GetTranslatedValue(Assembly a, int id, bool includeID)
		{
			return GetTranslatedValue(a, StringUtil.IsEmpty(this.currentLanguage)?this.defaultLanguage:this.currentLanguage, id, includeID);
		}

		public string GetTranslatedValue(Type t, int id, bool includeID)
		{
			return GetTranslatedValue(t.Assembly, id, includeID);
		}
		
		public string GetTranslatedValue(Type t, string lang, int id, bool includeID)
		{
			return GetTranslatedValue(t.Assembly, lang, id, includeID);
		}
		
		// OVERLOADS3
		public string GetTranslatedValue(string externalKey, string lang, string id)
		{
			return getTranslatedValue(this.externals, externalKey, lang, id.ToString(CultureInfo.InvariantCulture));
		}

		public string GetTranslatedValue(Assembly a, string lang, string id)
		{
			return getTranslatedValue(this.assemblies, a.Location, lang, id.ToString(CultureInfo.InvariantCulture));
		}

		public string GetTranslatedValue(Assembly a, string id)
		{
			return GetTranslatedValue(a, StringUtil.IsEmpty(this.currentLanguage)?this.defaultLanguage:this.currentLanguage, id);
		}

		public string GetTranslatedValue(Type t, string id)
		{
			return GetTranslatedValue(t.Assembly, id);
		}
		
		public string GetTranslatedValue(Type t, string lang, string id)
		{
			return GetTranslatedValue(t.Assembly, lang, id);
		}

		public System.Collections.ICollection ExternalKeys {get{return this.externals.Keys;}}
	}
}
