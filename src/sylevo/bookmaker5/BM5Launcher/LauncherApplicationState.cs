/*
 * Enumerates the install and update states the launcher reports per application.
 */
using System;

namespace sylevo.bookmaker5.BM5Launcher
{
    public enum LauncherApplicationState
    {
        Unknown,
        NotInstalled,
        Obsolete,
        UpToDate,
        UpdateAvailable,
        Broken,
    }
}
