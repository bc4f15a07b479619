/*
 * Enumerates the failure sources used to classify launcher exceptions.
 */
namespace sylevo.bookmaker5.BM5Launcher
{
    public enum BM5LauncherExceptionType
    {
        Generic,
        LicensServer,
        BM5Server,
        Dongle,
        Network,
        Security,

    }
}
