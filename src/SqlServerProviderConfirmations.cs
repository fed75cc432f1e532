/*
 * Declares the provider's confirmation kinds, which hold a single value.
 */
using System.Resources;

namespace Quest.Toad.SqlServer
{
    public enum SqlServerProviderConfirmations
    {
        MessageOnExitImportRegisteredServersWizard,
    }
}
