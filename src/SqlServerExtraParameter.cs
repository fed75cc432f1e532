using System;
using Quest.Toad.SqlServer.Common;
using Quest.Toad.Util;

namespace Quest.Toad.SqlServer
{
    /// <summary>
    /// Marked serializable so a name/value pair can be stored with the connection options that hold
    /// it.
    /// </summary>
    [Serializable]
    public class SqlServerExtraParameter
    {
        /// <summary>
        /// Name of connection parameter.
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Value of connection parameter.
        /// </summary>
        public string Value
        {
            get;
            set;
        }
    }
}
