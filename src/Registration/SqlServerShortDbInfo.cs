/*
 * Read-only summary of one database: its name, its owner, and flags for access, system object and
 * federation membership. The constructor fixes the values and they are exposed only through
 * getters, so an instance cannot change after it is built.
 */
namespace Quest.Toad.SqlServer.Registration
{
    /// <summary>
    /// SqlServerShortDbInfo
    /// </summary>
    internal sealed class SqlServerShortDbInfo
    {
        private string name;
        private string owner;
        private bool hasAccess;
        private bool isSystemObject;
        private bool isFederationMember;

        /// <summary>
        /// SqlServerShortDbInfo
        /// </summary>
        /// <param name="name">name</param>
        /// <param name="owner">owner</param>
        /// <param name="hasAccess">hasAccess</param>
        /// <param name="isSystemObject">isSystemObject</param>
        /// <param name="isFederationMember">isFederationMember</param>
        public SqlServerShortDbInfo(string name, string owner, bool hasAccess, bool isSystemObject, bool isFederationMember)
        {
            // Arguments are stored as given with no checks, so a null name or owner is kept and
            // returned as null by the properties.
            this.name = name;
            this.owner = owner;
            this.hasAccess = hasAccess;
            this.isSystemObject = isSystemObject;
            this.isFederationMember = isFederationMember;
        }

        /// <summary>
        /// Name
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Owner
        /// </summary>
        public string Owner
        {
            get { return owner; }
        }

        /// <summary>
        /// HasAccess
        /// </summary>
        public bool HasAccess
        {
            get { return hasAccess; }
        }

        /// <summary>
        /// IsSystemObject
        /// </summary>
        public bool IsSystemObject
        {
            get { return isSystemObject; }
        }

        /// <summary>
        /// IsFederationMember
        /// </summary>
        public bool IsFederationMember
        {
            // Like the other properties, it has no setter; a different value needs a new instance.
            get { return isFederationMember; }

        }
    }
}
