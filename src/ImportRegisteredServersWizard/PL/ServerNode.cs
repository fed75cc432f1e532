/*
 * Tree node for one imported server, carrying the ConnectParams that the import code fills in. Its
 * tooltip shows the server name, and its icon reflects whether the node can be moved.
 */
using System;
using Quest.Toad.Controls;
namespace Quest.Toad.SqlServer.ImportRegisteredServersWizard.PL
{
	/// <summary>
	/// Тестовый класс  представляющий элемент дерева
	/// </summary>
	[Serializable]
	internal sealed class ServerNode:BaseNode
	{
		/// <summary>
		/// Each node starts with its own default ConnectParams, so the importers can set fields on
		/// it directly without assigning one first.
		/// </summary>
		ConnectParams m_connectionParams = new ConnectParams();
        public ServerNode()
        {
            ImageIndex = CompositeImageManager.CompositeImageIndex(EnumBWConversionMode.None, new int[] { 40 });
            SelectedImageIndex = CompositeImageManager.CompositeImageIndex(EnumBWConversionMode.None, new int[] { 40 });
        }
		public ServerNode(string Text):base(Text)
		{            
            ImageIndex = CompositeImageManager.CompositeImageIndex(EnumBWConversionMode.None, new int[] { 40 });
            SelectedImageIndex = CompositeImageManager.CompositeImageIndex(EnumBWConversionMode.None, new int[] { 40 });
        }

		public override string ToolTip
		{
			get
			{
				// Reads through ConnectParams.Server, so "." or an empty name shows as "(local)".
				return ConnectionParams.Server;
			}
		}

		public override string ToStringType()
		{
			return "Server";
		}
		public ConnectParams ConnectionParams
		{
			get
			{
				return m_connectionParams;
			}
			set
			{
				m_connectionParams = value;
			}
		}
		public override bool CanMove
		{
			get
			{
				return m_canMove;
			}
			set
			{
				m_canMove = value;
				// Movable nodes get the same composite index as the constructors; fixed nodes get
				// the raw index 40, set directly.
				if(value)
				{
                    ImageIndex = CompositeImageManager.CompositeImageIndex(EnumBWConversionMode.None, new int[] { 40 });
                    SelectedImageIndex = CompositeImageManager.CompositeImageIndex(EnumBWConversionMode.None, new int[] { 40 });
				}
				else
				{
					this.ImageIndex = 40;
					this.SelectedImageIndex = 40;
				}
			}
		}
		
	}
}
