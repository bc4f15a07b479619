/*
 * Keeps a name-keyed cache of resources loaded from files under a root directory and keeps it in
 * step with the disk. Init must run first: it records the root, can fill the cache by walking
 * every subdirectory for files that match the filter, and can start a FileSystemWatcher whose
 * events reload, rename or drop cache entries and raise ResourceChanged. GetResource then serves
 * entries from the cache and loads missing ones on demand, or reads straight from disk when
 * caching is off. Subclasses supply how a file is parsed and copied; XmlResourceManager parses XML
 * documents and hands out deep copies by default.
 */
using System;
using System.Collections;
using System.IO;

using homegrown.text;


namespace homegrown.resources
{

    /// <summary>
    /// Handlers receive the resource's relative name as sender, not the manager.
    /// </summary>
    public delegate void FileResourceChangedHandler(object sender);

    /// <summary>
    /// The relative name arrives as sender and the loaded object as resource; this fires only
    /// during the initial directory walk, while later creations raise ResourceChanged.
    /// </summary>
    public delegate void FileResourceAddedHandler(object sender,
        object resource);


    /// <summary>
    /// Provide the base infrastructure for watching a directory
    /// </summary>
    public abstract class BaseFileBasedResourceManager
    {

        /// <summary>
        /// Used both to trim the root path and to join relative names, so cache keys take the form
        /// "forms\order.xml".
        /// </summary>
        public static readonly string PathSeperator = "\\";

        /// <summary>
        /// Maps relative resource names to loaded objects; additions and removals take the SyncRoot
        /// lock.
        /// </summary>
        protected Hashtable cache = new Hashtable();

        protected bool initialized = false;

        protected bool cacheEnabled = false;

        protected string rootPath;


        public bool Initialized {
            get { return initialized; }
        }

        public bool CacheEnabled {
            get { return cacheEnabled; }
        }

        /// <summary>
        /// File pattern for both the initial walk and the watcher; subclasses set it in their
        /// constructors.
        /// </summary>
        protected string filter = "*.*";


        private Logger log;

        public Logger Log {
            get { return log; }
        }


        /// <summary>
        /// This default preloads every matching file when caching is on; subclasses may override it
        /// to pass a different loadOnInit.
        /// </summary>
        public virtual void Init(Logger log, string dirpath,
            bool cacheEnabled, bool watchChanges)
        {
            Init(log, dirpath, cacheEnabled, watchChanges, true);
        }


        protected void Init(Logger log, string dirpath,
            bool cacheEnabled, bool watchChanges, bool loadOnInit)
        {
            this.log = log;

            // remove the ending separator if it is present
            rootPath = dirpath;

            // Trimming one trailing backslash lets rootPath.Length + 1 in the watcher handlers
            // skip exactly the separator: "C:\res\" becomes "C:\res", so "C:\res\a.xml" yields
            // "a.xml".
            if (rootPath.EndsWith(PathSeperator))
            {
                rootPath = rootPath.Substring(0, rootPath.Length - 1);
            }

            this.cacheEnabled = cacheEnabled;
            this.initialized = true;

            // A null logger is accepted here, but the error paths and watcher handlers call Log
            // without a check, so they need one.
            if (this.log != null) {
                this.log.Log("BaseFileManager.Init: dirpath: " +
                    dirpath, 4);
                this.log.Log("BaseFileManager.Init: cacheEnabled: " +
                    cacheEnabled, 4);
                this.log.Log("BaseFileManager.Init: watchChanges: " +
                    watchChanges, 4);
                this.log.Log("BaseFileManager.Init: loadOnInit: " +
                    loadOnInit, 4);
            }

            // With caching off nothing is preloaded and no watcher starts, even if watchChanges is
            // true, so GetResource reads from disk on every call.
            if (!cacheEnabled) {
                return;
            }

            // initialize the cache with all resources in 'root' directory
            if (loadOnInit) {
                DirectoryInfo di = new DirectoryInfo(dirpath);
                RecursiveAdd(di, null);
            }

            if (!watchChanges) {
                return;
            }

            // once files are loaded we start watching for changes
            FileSystemWatcher fsw = new FileSystemWatcher(dirpath);
            // The watcher uses the same pattern and covers subdirectories, so its events arrive
            // for the same kind of file the walk loaded.
            fsw.Filter = this.filter;
            fsw.IncludeSubdirectories = true;

            fsw.Changed += new FileSystemEventHandler(fileChanged);
            fsw.Renamed += new RenamedEventHandler(fileRenamed);
            fsw.Created += new FileSystemEventHandler(fileCreated);
            fsw.Deleted += new FileSystemEventHandler(fileDeleted);

            // Events begin only now, after the initial load has finished.
            fsw.EnableRaisingEvents = true;
        }


        /// <summary>
        /// Handles the subdirectories before the files of each directory, carrying the relative
        /// path so far; the root call passes null so top-level names get no leading separator, e.g.
        /// "a.xml" at the root and "forms\b.xml" one level down.
        /// </summary>
        private void RecursiveAdd(DirectoryInfo dir, string recursivePath) {
            // go through all of the 'sub' directories
            foreach (DirectoryInfo d in dir.GetDirectories()) {
                RecursiveAdd(d, recursivePath != null ? recursivePath +
                    PathSeperator + d.Name : d.Name);
            }

            // then go though all of the files in the directory
            string rn;
            object o;

            foreach (FileInfo f in dir.GetFiles(this.filter)) {
                rn = recursivePath != null ? recursivePath +
                    PathSeperator + f.Name : f.Name;

                // A file that throws is logged and skipped so the walk goes on; a null result is
                // still stored, and getFromCache treats it as missing.
                try {
                    o = LoadResource(f.FullName);
                    putIntoCache(rn, o);

                    OnResourceAdded(rn, o);

                } catch (Exception e) {
                    this.Log.Log(this.GetType().Name +
                        ".RecursiveAdd", e);
                }
            }
        }


        /// <summary>
        /// Raised once for each file that RecursiveAdd loads.
        /// </summary>
        private void OnResourceAdded(string resourceName, object resource)
        {
            if (ResourceAdded != null) {
                ResourceAdded(resourceName, resource);
            }
        }


        /// <summary>
        /// GetResource and loadResourceWithRetry catch only IOException from this; other exceptions
        /// reach their callers, while RecursiveAdd logs every exception.
        /// </summary>
        protected abstract object LoadResource(string filepath);
        /// <summary>
        /// Produces the copy handed out when GetResource is asked to clone, so changes made by the
        /// caller do not reach the cached instance.
        /// </summary>
        protected abstract object CloneResource(object resource);


        /// <summary>
        /// Returns null before Init. With caching on, a miss loads rootPath plus separator plus
        /// name and caches the result; an IOException is logged and yields null.
        /// </summary>
        public object GetResource(string resourceName, bool clone)
        {
            if (! Initialized)
            {
                return null;
            }

            if (CacheEnabled)
            {
                // first see if it exists in the cache
                object resource = getFromCache(resourceName);

                // not in cache might not be there at the start,
                // so we attempt to load it
                if (resource == null)
                {

                    // A null load result is cached as well, and because getFromCache treats null
                    // as missing, the next call tries the load again.
                    try
                    {
                        resource = LoadResource(rootPath + PathSeperator + resourceName);

                        // then add to cache
                        putIntoCache(resourceName, resource);
                    }
                    catch (IOException e)
                    {
                        this.Log.Log(e);
                        return null;
                    }
                }

                if (clone)
                {
                    return CloneResource(resource);
                }

                // just return it
                return resource;
            }

            // cache not enabled so return the resource object
            return LoadResource(rootPath + PathSeperator + resourceName);
        }


        /// <summary>
        /// Reads without the lock; a missing name and a stored null both yield null.
        /// </summary>
        protected object getFromCache(string resourceName)
        {
            if (!cache.ContainsKey(resourceName))
                return null;

            return cache[resourceName];
        }


        /// <summary>
        /// Adds or replaces, so a later load for the same name overwrites the older object.
        /// </summary>
        protected void putIntoCache(string resourceName, object resource)
        {
            // needs to be thread safe
            lock (this.cache.SyncRoot)
            {
                cache[resourceName] = resource;
            }
        }


        protected void removeFromCache(string resourceName)
        {
            // needs to be thread safe
            lock (this.cache.SyncRoot)
            {
                cache.Remove(resourceName);
            }
        }


        /// <summary>
        /// Raised with the relative name after a watched file is changed, created or deleted.
        /// </summary>
        public event FileResourceChangedHandler ResourceChanged;

        protected virtual void fileChanged(object sender,
            FileSystemEventArgs e)
        {
            this.Log.Log("BaseFileBasedResourceManager.fileCanged: " + e.FullPath, LoggerLevel.Debug);

            string rn = e.FullPath.Substring(rootPath.Length + 1);

            // Only Created and Changed reach the reload branch; other change types are only
            // logged.
            switch (e.ChangeType)
            {
                case WatcherChangeTypes.Created:
                case WatcherChangeTypes.Changed:

                    this.Log.Log(string.Format("resource changed, reloading: {0}", rn), LoggerLevel.Debug);

                    // A null result means every attempt failed or the subclass returned null; the
                    // previously cached object then stays in place.
                    object resource = loadResourceWithRetry(e.FullPath);
                    if (resource != null)
                    {
                        // place into the cache
                        putIntoCache(rn, resource);

                        // call the ResourceChanged event
                        if (ResourceChanged != null) {
                            ResourceChanged(rn);
                        }

                        this.Log.Log(string.Format("Resource {0} reloaded", rn), LoggerLevel.Message);
                    }
                    else
                    {
                        this.Log.Log(string.Format("Resource {0} could not be loaded", rn), LoggerLevel.Error);
                    }

                    break;

                default:

                    this.Log.Log(string.Format("Unknown changetype: {0}", e.ChangeType), LoggerLevel.Error);
                    break;
            }
        }


        /// <summary>
        /// Tries LoadResource up to LOAD_RETRY_COUNT + 1 times, six with the value 5, sleeping 50
        /// ms after each IOException, so a file still being written gets about 300 ms to become
        /// readable; exceptions other than IOException are not caught, and null comes back if no
        /// attempt succeeds.
        /// </summary>
        protected object loadResourceWithRetry(string filePath)
        {
            object o = null;
            bool loaded = false;

            for (int i = 0; !loaded && i <= LOAD_RETRY_COUNT; i++)
            {
                try
                {
                    o = LoadResource(filePath);
                    loaded = true;
                }
                catch (IOException e)
                {
                    this.Log.Log("IOException, try #" + i, 1);
                    // this could be more robust, but 50ms should
                    // prevent our file from being locked
                    // while we write it.
                    System.Threading.Thread.Sleep(50);					
                }
            }

            return o;
        }


        protected const int LOAD_RETRY_COUNT = 5;



        /// <summary>
        /// Moves the cached object from the old relative name to the new one without reloading and
        /// without raising ResourceChanged; if the old name was not cached, a null entry is stored
        /// under the new name.
        /// </summary>
        protected virtual void fileRenamed(object sender,
            RenamedEventArgs e)
        {
            this.Log.Log("BaseFileBasedResourceManager.fileRenamed: " + e.FullPath, LoggerLevel.Debug);

            string oldValue = e.OldFullPath.Substring(rootPath.Length + 1);
            string newValue = e.FullPath.Substring(rootPath.Length + 1);

            // update the cache with new resource name
            object resource = cache[oldValue];

            lock (this.cache.SyncRoot)
            {
                cache.Remove(oldValue);
                cache[newValue] = resource;
            }
        }

        /// <summary>
        /// For subclasses that catch parse errors themselves and return null instead of throwing.
        /// </summary>
        protected virtual void logExceptionWhenLoadingResource(string filePath, Exception ex)
        {
            this.Log.Log(
                string.Format("File ({0} )threw exception when loading into the resource manager.",
                filePath),
                ex
            );
        }

        public event FileResourceAddedHandler ResourceAdded;

        /// <summary>
        /// Works like the Changed branch of fileChanged: it loads with retry, caches the result and
        /// raises ResourceChanged rather than ResourceAdded.
        /// </summary>
        protected virtual void fileCreated(object sender, FileSystemEventArgs e)
        {
            this.Log.Log("BaseFileBasedResourceManager.fileCreated: " + e.FullPath, LoggerLevel.Debug);

            string rn = e.FullPath.Substring(rootPath.Length + 1);
            object resource = loadResourceWithRetry(e.FullPath);

            if (resource != null)
            {
                // place into the cache
                putIntoCache(rn, resource);

                // call the ResourceChanged event
                if (ResourceChanged != null) {
                    ResourceChanged(rn);
                }

                this.Log.Log(string.Format("Resource {0} added", rn), LoggerLevel.Message);
            }
            else
            {
                this.Log.Log(string.Format("Resource {0} could not be loaded", rn), LoggerLevel.Error);
            }
        }

        /// <summary>
        /// Drops the entry and still raises ResourceChanged, so listeners learn of deletions
        /// through the same event as changes.
        /// </summary>
        protected virtual void fileDeleted(object sender, FileSystemEventArgs e)
        {
            this.Log.Log("BaseFileBasedResourceManager.fileDeleted: " + e.FullPath, LoggerLevel.Debug);

            string rn = e.FullPath.Substring(rootPath.Length + 1);

            lock (this.cache.SyncRoot)
            {
                cache.Remove(rn);
            }

            this.Log.Log(string.Format("Resource {0} removed", rn), LoggerLevel.Message);


            if (ResourceChanged != null) {
                ResourceChanged(rn);
            }
        }
    }

    /// <summary>
    /// Manager for *.xml files whose static constructor creates the shared instance; Init must be
    /// called on that instance before documents can be read.
    /// </summary>
    public class XmlResourceManager: BaseFileBasedResourceManager
    {
        private static XmlResourceManager __instance;

        static XmlResourceManager()
        {
            __instance = new XmlResourceManager();
        }


        public static XmlResourceManager Instance {
            get { return __instance; }
        }


        protected XmlResourceManager()
        {
            this.filter = "*.xml";
        }

        /// <summary>
        /// Catches only XmlException, turning a parse error into a logged null; IOException still
        /// propagates to the retry loop and to GetResource.
        /// </summary>
        protected override object LoadResource(string filepath)
        {
            try
            {
                return xml.Document.LoadFile(filepath);
            }
            catch (System.Xml.XmlException e)
            {
                logExceptionWhenLoadingResource(filepath, e);
                return null;
            }
        }

        /// <summary>
        /// Copies the root element and all its descendants into a new document, so the cached
        /// document is never handed out itself.
        /// </summary>
        protected override object CloneResource(object resource)
        {
            xml.Document d = (xml.Document)resource;

            xml.Document newDocument = new xml.Document();
            newDocument.AppendChild(
                newDocument.ImportNode(d.DocumentElement, true));

            return newDocument;
        }

        /// <summary>
        /// Defaults to a clone, so callers may modify the returned document.
        /// </summary>
        public xml.Document GetXmlResource(string resourceName)
        {
            return this.GetXmlResource(resourceName, true);
        }

        /// <summary>
        /// Any exception, including a failed cast or a failed clone, is logged and becomes null.
        /// </summary>
        public xml.Document GetXmlResource(string resourceName, bool clone)
        {
            try
            {
                return (xml.Document)this.GetResource(resourceName, clone);
            }
            catch (System.Exception ex)
            {
                this.Log.Log(ex);
                return null;
            }
        }
    }
}
