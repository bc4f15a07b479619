/*
 * Carries a BM5ClientExceptionType, and builds its message from a translated text for that type
 * plus optional extra detail.
 */
using System;
using homegrown.text;
using homegrown.util;

namespace sylevo.bookmaker5.client
{
	public class BM5ClientException:Exception
	{
		public BM5ClientExceptionType Type{get;private set;}
		/// <summary>
		/// Looks up the key "BM5ClientException" plus the type name; for example, Network gives
		/// "BM5ClientExceptionNetwork". Non-empty extra text is appended on a new line.
		/// </summary>
		private static string getMessage(BM5ClientExceptionType type,string additionalMessage)
		{
			string ret=homegrown.globalization.Translator.GetValue(typeof(BM5ClientException),"BM5ClientException"+type.ToString());
			if(!additionalMessage.IsEmpty())
			{
				ret=ret+"\r\n"+additionalMessage;
			}
			return ret;
		}

		public BM5ClientException(BM5ClientExceptionType type,string message, Exception innerException):base(getMessage(type,message),innerException)
		{
			Type=type;
		}
		public BM5ClientException(BM5ClientExceptionType type,string message):this(type,message,null)
		{
		}
		public BM5ClientException(BM5ClientExceptionType type):this(type,null,null)
		{
		}
		/// <summary>
		/// Uses the inner exception's message as the extra text.
		/// </summary>
		public BM5ClientException(BM5ClientExceptionType type,Exception innerException):this(type,innerException.Message,innerException)
		{
		}
		/// <summary>
		/// Prefixes the type name to the standard exception text.
		/// </summary>
		public override string ToString()
		{
			return "Error-Type: "+Type.ToString()+": "+base.ToString();
		}
	}
}
