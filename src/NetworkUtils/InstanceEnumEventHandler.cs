#region Using Directives


#endregion

namespace Quest.Toad.SqlServer.NetworkUtils
{
    /// <summary>
    /// The delegate for the InstanceNameEnumed event.
    /// </summary>
    public delegate void InstanceEnumEventHandler(object sender, InstanceEnumEventArgs e);
}
