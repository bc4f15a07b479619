/*
 * Declares a translator kind and a callback that receives a resource name.
 */
using System;

namespace homegrown.globalization {
	public enum TranslatorType {
		Attribute,
		Text
	}    

	public delegate void ExternalFileDelegate( string resourceName );
}
