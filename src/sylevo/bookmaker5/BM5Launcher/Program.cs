using System;

namespace sylevo.bookmaker5.BM5Launcher
{
    static class Program
    {
        /// <summary>
        /// Starts the launcher as a single instance; the command line keeps the program's own path
        /// first, which BaseAppForm.ParseParameters drops.
        /// </summary>
        [STAThread]
        static void Main()
        {
            new SingleInstanceController().Run(Environment.GetCommandLineArgs());
        }
    }
}
