// Stand-in for the host application's tree list and grid controls: ToadTreeList
// (Quest.Toad.TreeList) and ToadGridControl with SettingOverride (Quest.Toad.Grid).
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using Quest.Toad.Util;

namespace Quest.Toad.TreeList
{
	/// <summary>A tree list whose node images come from the host's global image list.</summary>
	public class ToadTreeList : DevExpress.XtraTreeList.TreeList
	{
		public ToadTreeList() { SelectImageList = Global.ImageList; }
	}
}

namespace Quest.Toad.Grid
{
	public enum SettingOverride { Default, Yes, No }

	public class ToadGridControl : GridControl
	{
		public GridView GridView { get { return MainView; } }
		public bool Editable { get { return MainView.OptionsBehavior.Editable; } set { MainView.OptionsBehavior.Editable = value; } }
		public bool AutoPopulateColumns { get { return MainView.OptionsBehavior.AutoPopulateColumns; } set { MainView.OptionsBehavior.AutoPopulateColumns = value; } }

		// Host grid features the module switches off or leaves as they are.
		public bool AllowCardView { get; set; }
		public bool AllowDataHistogram { get; set; }
		public bool AllowDeleteRow { get; set; }
		public bool AllowInsertRow { get; set; }
		public bool AllowPrint { get; set; }
		public bool AllowPublishing { get; set; }
		public bool AllowSendToLocalStorage { get; set; }
		public bool AllowSendToVisualization { get; set; }
		public bool AllowTransformAndCleanse { get; set; }
		public SettingOverride AllowFilter { get; set; }
		public SettingOverride AllowFooter { get; set; }
		public SettingOverride AllowGroup { get; set; }
		public SettingOverride AllowSort { get; set; }
		public bool ConfirmationRowDeletion { get; set; }
		public bool ShowContextMenu { get; set; }
		public bool ShowNavigatorPanelEditButtons { get; set; }
		public bool UseEmbeddedNavigator { get; set; }
	}
}
