// Stand-in for the third-party control library: menu/toolbar item types (namespace DevExpress.XtraBars).
using System;
using System.ComponentModel;

namespace DevExpress.XtraBars
{
	public class BarItem : Component
	{
		public bool Enabled { get; set; } = true;
	}

	public class ItemClickEventArgs : EventArgs
	{
		public ItemClickEventArgs(BarItem item) { Item = item; }
		public BarItem Item { get; }
	}
}
