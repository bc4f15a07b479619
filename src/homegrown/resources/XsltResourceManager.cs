/*
 * Manages *.xsl files and caches compiled XSLT transforms. Init never preloads, so each stylesheet
 * is compiled on its first GetXsl call and is cached when caching is on. Any watcher event empties
 * the whole cache instead of reloading one entry, and cached transforms are shared rather than
 * copied.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml.Xsl;

using homegrown.text;


namespace homegrown.resources
{
    public class XsltResourceManager: BaseFileBasedResourceManager
    {
        private static XsltResourceManager __instance;

        static XsltResourceManager()
        {
            __instance = new XsltResourceManager();
        }


        public static XsltResourceManager Instance {
            get { return __instance; }
        }


        protected XsltResourceManager()
        {
            this.filter = "*.xsl";
        }

        /// <summary>
        /// Passes false for loadOnInit; the watcher still starts when caching and watching are both
        /// on.
        /// </summary>
        public override void Init(Logger log, string dirpath,
            bool cacheEnabled, bool watchChanges)
        {
            this.Init(log, dirpath, cacheEnabled, watchChanges, false);
        }


        public XslCompiledTransform GetXsl(string resourceName)
        {
            // Asks for no clone, so every caller gets the same cached transform.
            return (XslCompiledTransform)GetResource(resourceName, false);
        }


        protected override object CloneResource(object resource)
        {
            return resource; // XSLTs are not statefull
        }

        /// <summary>
        /// Every load or compile failure is logged and returns null, so no IOException leaves this
        /// method; a null result is cached and the stylesheet is compiled again on the next
        /// request.
        /// </summary>
        protected override object LoadResource(string filepath)
        {
            try
            {
                if(this.Log!=null)
                    Log.Log("LoadResource: " + filepath, 0);

                XslCompiledTransform xslTransform = new XslCompiledTransform();
                xslTransform.Load(filepath);
                return xslTransform;
            }
            catch (XsltCompileException e)
            {
                logExceptionWhenLoadingResource(filepath, e);
                return null;
            }
            catch (System.Xml.XmlException e)
            {
                logExceptionWhenLoadingResource(filepath, e);
                return null;
            }
            catch (System.Exception e) {
                logExceptionWhenLoadingResource(filepath, e);
                return null;
            }
        }


        /// <summary>
        /// Unlike the base handler, nothing is reloaded here and ResourceChanged is not raised.
        /// </summary>
        protected override void fileChanged(object sender, FileSystemEventArgs e)
        {
            Log.Log("XsltResourceManager.fileCanged: " + e.FullPath, 0);

            clearCache();
        }

        protected override void fileRenamed(object sender, RenamedEventArgs e)
        {
            Log.Log("XsltResourceManager.fileRenamed: " + e.FullPath, 0);

            clearCache();
        }

        protected override void fileCreated(object sender, FileSystemEventArgs e)
        {
            Log.Log("XsltResourceManager.fileCreated: " + e.FullPath, 0);

            clearCache();
        }

        protected override void fileDeleted(object sender, FileSystemEventArgs e)
        {
            Log.Log("XsltResourceManager.fileDeleted: " + e.FullPath, 0);

            clearCache();
        }

        /// <summary>
        /// Copying the keys first means the Hashtable is not changed while its keys are enumerated;
        /// removeFromCache takes the same SyncRoot lock again, which the thread may do because
        /// Monitor locks can be re-entered by the thread that holds them.
        /// </summary>
        private void clearCache()
        {
            lock (this.cache.SyncRoot)
            {
                // Once you have XSLTs that import others, modifying an
                // 'included' file also raises an event on the 'main' file,
                // so the whole cache is cleared instead of reloading
                // individual entries.

                // Solution; get all the keys, then remove them.

                IList a = new ArrayList(this.cache.Keys);

                foreach (string key in a)
                {
                    this.removeFromCache(key);
                }
            }
        }
    }
}
