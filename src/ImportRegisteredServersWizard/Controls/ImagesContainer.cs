using System.Windows.Forms;
using Quest.Toad.Util;

namespace Quest.Toad.SqlServer.ImportRegisteredServersWizard.Controls
{
    /// <summary>
    /// Images of the wizard's trees: the nodes' image indexes are indexes into the host's
    /// global image list.
    /// </summary>
    internal sealed class ImagesContainer
    {
        public ImageList TreeIcons
        {
            get { return Global.ImageList; }
        }
    }
}
