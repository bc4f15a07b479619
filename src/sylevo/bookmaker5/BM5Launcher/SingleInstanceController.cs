/*
 * Specializes the generic single-instance controller for BM5LauncherApp, returning a new MainForm
 * each time CreateMainForm is called.
 */
using homegrown.app;

namespace sylevo.bookmaker5.BM5Launcher
{
    public class SingleInstanceController : SingleInstanceController<BM5LauncherApp>
    {
        #region Overrides of SingleInstanceController<BM5LauncherApp>

        protected override BaseAppForm<BM5LauncherApp> CreateMainForm()
        {
            return new MainForm();
        }

        #endregion
    }
}
