/*
 * Opens the Azure portal page in the built-in browser from a bar item click or a direct call; when
 * Global reports InvokeRequired, the call re-posts itself through Global.BeginInvoke.
 */
using DevExpress.XtraBars;
using Quest.Toad.Util;
using Quest.Toad.WebBrowser;
namespace Quest.Toad.SqlServer.Azure
{
    public static class SqlAzurePortal
    {
        private delegate void EmptyArgumentDelegate();

        public static void LaunchWebSite(object sender, ItemClickEventArgs e)
        {
            LaunchWebSite();
        }

        public static void LaunchWebSite()
        {
            if (Global.InvokeRequired)
                Global.BeginInvoke(new EmptyArgumentDelegate(LaunchWebSite));
            else
                BrowserForm.Open("toad://sqlazureportal/");
        }
    }
}
