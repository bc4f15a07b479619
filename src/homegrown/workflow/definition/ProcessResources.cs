/*
 * Stores translated strings per language. The languages table maps a language key to a Hashtable
 * of message id to Resource. AddString creates a language table on demand and replaces any entry
 * with the same id. GetString looks in the requested language, then in the fallback language, and
 * returns null if neither has the id.
 */
using System;
using System.Collections;

namespace homegrown.workflow.definition 
{
	public class ProcessResources
	{
		private readonly IDictionary languages;
		private readonly string fallbackLanguage;

		public ProcessResources(string fallbackLanguage)
		{
			this.languages = new Hashtable();
			this.fallbackLanguage = fallbackLanguage;
		}
		
		public string GetString(string lang, string msgId)
		{
			// Example: with fallback "en" and AddString("en", "hi", "Hello"), GetString("de",
			// "hi") finds no "de" table and returns "Hello".
			Resource resource = GetResource(lang, msgId);
			return resource == null ? null : resource.StringValue;
		}
		
		public void AddString(string lang, string msgId, string value)
		{
			Hashtable resources = GetLanguageResources(lang, true);
			Resource resource = new Resource();
			resource.MsgId = msgId;
			resource.StringValue = value;
			// A second AddString with the same language and msgId replaces the earlier resource.
			resources[msgId] = resource;
		}
		
		private Resource GetResource(string lang, string key)
		{
			Hashtable resources = GetLanguageResources(lang, false);
			if (resources != null && resources.Contains(key))
			{
				return (Resource) resources[key];
			}
			
			// A null fallback skips the second lookup. When lang equals the fallback, the same
			// table is simply searched twice.
			if (fallbackLanguage != null) 
			{
				resources = GetLanguageResources(fallbackLanguage, false);
				if (resources != null && resources.Contains(key))
				{
					return (Resource) resources[key];
				}
			}
			
			return null;
		}
		
		private Hashtable GetLanguageResources(string lang, bool createIfNotExist)
		{
			Hashtable resources = null;
			// Hashtable.Contains throws ArgumentNullException for a null key, so lang must not be
			// null.
			if (languages.Contains(lang))
			{
				resources = (Hashtable) languages[lang];
			}
			else if (createIfNotExist)
			{
				resources = new Hashtable();
				languages[lang] = resources;
			}
			
			return resources;
		}
		
		private class Resource
		{
			private string msgId;
			private string stringValue;
			private byte[] byteValue;

			public string MsgId 
			{
				get 
				{
					return msgId;
				}
				
				set 
				{
					msgId = value;
				}
			}
			
			public byte[] ByteValue 
			{
				get 
				{
					return byteValue;
				}
				
				set 
				{
					byteValue = value;
				}
			}
			
			public string StringValue 
			{
				get 
				{
					return stringValue;
				}
				
				set 
				{
					stringValue = value;
				}
			}
		}
	}
}
