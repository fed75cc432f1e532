namespace Quest.Toad.ConnectionManager
{
    /// <summary>
    /// Default comes first, so an unset value means the default protocol.
    /// </summary>
    public enum NetworkProtocolTypes { Default, SharedMemory, TCP, NamedPipes }
}
