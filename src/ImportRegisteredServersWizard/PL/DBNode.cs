/*
 * Database node for the import tree: both constructors set the normal and selected image indexes
 * to 7, and its type label is "Database".
 */
using System;

namespace Quest.Toad.SqlServer.ImportRegisteredServersWizard.PL
{
    [Serializable]
    internal sealed class DBNode : BaseNode
    {
        public DBNode()
        {
            ImageIndex = 7;
            SelectedImageIndex = 7;
        }

        public DBNode(string Text)
            : base(Text)
        {
            ImageIndex = 7;
            SelectedImageIndex = 7;
        }

		public override string ToStringType()
		{
			return "Database";
		}
	}
}
