/*
 * Delegate type for launcher application events carrying BM5AppEventArgs data.
 */
namespace sylevo.bookmaker5.BM5Launcher
{
    public delegate void BM5AppEventHandler(object sender, BM5AppEventArgs e);
}
