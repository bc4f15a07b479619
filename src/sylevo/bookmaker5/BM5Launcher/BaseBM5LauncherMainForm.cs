/*
 * Empty base form that ties the launcher main form to BM5LauncherApp.
 */
using homegrown.app;

namespace sylevo.bookmaker5.BM5Launcher
{
    public class BaseBM5LauncherMainForm : BaseAppForm<BM5LauncherApp>
    {
        public BaseBM5LauncherMainForm()
        {
        }
    }
}
