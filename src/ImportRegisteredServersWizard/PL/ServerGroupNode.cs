/*
 * A server-group node that keeps a full path, loads its servers from the registered-server list
 * for that path as child nodes, and switches its icon with its move permission. Its duplicate
 * check looks only at the top level of a tree view collection.
 */
using System;
using Quest.Toad.Controls;
using Quest.Toad.SqlServer.NetworkUtils;

namespace Quest.Toad.SqlServer.ImportRegisteredServersWizard.PL
{
    [Serializable]
    internal sealed class ServerGroupNode : BaseNode
    {
        public ServerGroupNode()
        {
            ImageIndex = CompositeImageManager.CompositeImageIndex(EnumBWConversionMode.Slight, 162);
            SelectedImageIndex = CompositeImageManager.CompositeImageIndex(EnumBWConversionMode.Slight, 162);
        }

        public ServerGroupNode(string Text)
            : base(Text)
        {
            // FullPath starts as the group's text, and LoadFromRegister passes it to
            // ServerInfo.GetRegisteredServers; the parameterless constructor leaves it empty.
            m_fullpath = Text;
            ImageIndex = CompositeImageManager.CompositeImageIndex(EnumBWConversionMode.Slight, 162);
            SelectedImageIndex = CompositeImageManager.CompositeImageIndex(EnumBWConversionMode.Slight, 162);
        }
      
        private string m_fullpath = string.Empty;
        public string FullPath
        {
            get { return m_fullpath; }
            set { m_fullpath = value; }
        }
        
        /// <summary>
        /// Movable groups show the composite image built from index 162, and locked groups show raw
        /// index 162, in both the normal and selected states.
        /// </summary>
        public override bool CanMove
        {
            get { return m_canMove; }
            set
            {
                m_canMove = value;
                if (value)
                {
                    ImageIndex = CompositeImageManager.CompositeImageIndex(EnumBWConversionMode.Slight, 162);
                    SelectedImageIndex = CompositeImageManager.CompositeImageIndex(EnumBWConversionMode.Slight, 162);
                }
                else
                {
                    ImageIndex = 162;
                    SelectedImageIndex = 162;
                }
            }
        }

		public override string ToStringType()
		{
			return "Server Group";
		}

        /// <summary>
        /// Unlike the base search, this checks only the top level of coll, matching trimmed text
        /// case-insensitively and the same runtime type name.
        /// </summary>
        public override bool ContainsInConnection(System.Windows.Forms.TreeNodeCollection coll, System.Windows.Forms.TreeNode node)
        {
            foreach (System.Windows.Forms.TreeNode parentNode in coll)
            {
                if ((parentNode.Text.Trim().Equals(node.Text.Trim(), System.StringComparison.CurrentCultureIgnoreCase)) &&
                    (parentNode.GetType().Name == node.GetType().Name))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This group must already be attached under a parent, because AddChild gets IDs and the
        /// shared map through the parent chain. Each returned server name becomes a child whose
        /// Server setting is that name.
        /// </summary>
        internal void LoadFromRegister()
        {
            string[] serValue = ServerInfo.GetRegisteredServers(FullPath);

            foreach (string ser in serValue)
            {
                ServerNode sNode = new ServerNode(ser);
                sNode.ConnectionParams.Server = ser;
                AddChild(sNode);
            }		
        }
    }
}
