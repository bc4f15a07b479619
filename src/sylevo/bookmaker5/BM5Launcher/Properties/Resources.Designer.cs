namespace sylevo.bookmaker5.BM5Launcher.Properties
{
    /// <summary>
    /// The launcher's images, read from Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("sylevo.bookmaker5.BM5Launcher.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap bm6_48
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("bm6_48"); }
        }

        internal static global::System.Drawing.Bitmap bm6_256
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("bm6_256"); }
        }

        internal static global::System.Drawing.Bitmap bm6_256_alpha
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("bm6_256_alpha"); }
        }

        internal static global::System.Drawing.Bitmap cog_3x
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("cog_3x"); }
        }
    }
}
