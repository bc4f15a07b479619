/*
 * Event data that carries one LauncherApplication; App is set only by the constructor.
 */
using System;

namespace sylevo.bookmaker5.BM5Launcher
{
    public class BM5AppEventArgs : EventArgs
    {
        public LauncherApplication App
        {
            get;
            private set;
        }

        public BM5AppEventArgs(LauncherApplication app)
        {
            App = app;
        }
    }
}
