#region Using Directives


#endregion

namespace Quest.Toad.SqlServer.NetworkUtils
{
    /// <summary>
    /// The delegate for the EnumError event.
    /// </summary>
    public delegate void EnumErrorEventHandler(object sender, EnumErrorEventArgs e);
}
