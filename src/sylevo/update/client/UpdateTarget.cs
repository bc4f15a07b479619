/*
 * Pairs an UpdateApplication with the base folder that holds it.
 */
using System.Xml.Serialization;

using homegrown.data;
using homegrown.reflection;
using homegrown.util;
using ICSharpCode.SharpZipLib.Zip;

namespace sylevo.update.client
{
	public class UpdateTarget
	{
		#region private fields
		
		private UpdateApplication app;
		private string baseFolder;
		
		#endregion
		
		public string BaseFolder
		{
			set	{baseFolder = value;}
			get	{return baseFolder;}
		}

		private string getVersionAssemblyPath()
		{
			// Joins with a backslash: base C:\app and VersionAssembly x.dll give C:\app\x.dll.
			return baseFolder + "\\" + app.VersionAssembly;
		}

		public UpdateApplication App
		{
			set	{app = value;}
			get	{return app;}
		}
	}
}
