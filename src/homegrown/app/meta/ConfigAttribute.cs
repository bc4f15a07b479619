/*
 * Marker attribute with no members, carrying no data of its own.
 */
using System;


namespace homegrown.app.meta {


	public class ConfigAttribute : Attribute {

	}


}
