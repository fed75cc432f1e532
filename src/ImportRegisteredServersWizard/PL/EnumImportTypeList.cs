/*
 * Lists the four import types offered by the registered-server import wizard.
 */
using System.Windows.Forms;

using Quest.Toad.SqlServer.Common;

namespace Quest.Toad.SqlServer.ImportRegisteredServersWizard.PL
{
    internal enum EnumImportTypeList { EnterpriseManager, QuestCentral , FromFile , CMSConnections }
}
