// Stand-in for the third-party control library: the data grid (namespaces DevExpress.XtraGrid,
// .Columns, .Views.Base, .Views.Grid) as a GridView over a WinForms DataGridView bound to the
// grid's DataSource.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
	public class GridControl : UserControl
	{
		private readonly DataGridView grid = new DataGridView
		{
			Dock = DockStyle.Fill,
			AllowUserToAddRows = false,
			AllowUserToDeleteRows = false,
			AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
		};

		public GridControl()
		{
			Controls.Add(grid);
			MainView = new GridView(grid);
		}

		public GridView MainView { get; }

		public object DataSource
		{
			get { return MainView.DataSource; }
			set { MainView.SetSource(value); }
		}
	}
}

namespace DevExpress.XtraGrid.Columns
{
	public class OptionsColumn
	{
		private readonly Action changed;
		private bool allowEdit = true;
		internal OptionsColumn(Action changed) { this.changed = changed; }
		public bool AllowEdit { get { return allowEdit; } set { allowEdit = value; changed(); } }
	}

	public class GridColumn
	{
		private readonly GridView view;
		private RepositoryItem columnEdit;
		internal readonly DataGridViewTextBoxColumn Column = new DataGridViewTextBoxColumn();

		internal GridColumn(GridView view)
		{
			this.view = view;
			Column.Tag = this;
			OptionsColumn = new OptionsColumn(Update);
		}

		public OptionsColumn OptionsColumn { get; }
		public string Caption { get { return Column.HeaderText; } set { Column.HeaderText = value; } }
		public string FieldName { get { return Column.Name; } set { Column.Name = value; view.Fill(); } }
		public RepositoryItem ColumnEdit { get { return columnEdit; } set { columnEdit = value; Update(); } }

		public int VisibleIndex
		{
			get { return Column.Visible ? Column.DisplayIndex : -1; }
			set
			{
				Column.Visible = value >= 0;
				if (value >= 0 && Column.DataGridView != null && value < Column.DataGridView.Columns.Count)
					Column.DisplayIndex = value;
			}
		}

		private void Update()
		{
			Column.ReadOnly = !OptionsColumn.AllowEdit || (columnEdit != null && columnEdit.ReadOnly);
		}
	}
}

namespace DevExpress.XtraGrid.Views.Base
{
	public class CellValueChangedEventArgs : EventArgs
	{
		public CellValueChangedEventArgs(int rowHandle, GridColumn column, object value)
		{
			RowHandle = rowHandle;
			Column = column;
			Value = value;
		}
		public int RowHandle { get; }
		public GridColumn Column { get; }
		public object Value { get; }
	}

	public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);
}

namespace DevExpress.XtraGrid.Views.Grid
{
	public enum NewItemRowPosition { None, Top, Bottom }

	public class GridOptionsView
	{
		private readonly Action changed;
		private NewItemRowPosition position;
		internal GridOptionsView(Action changed) { this.changed = changed; }
		public NewItemRowPosition NewItemRowPosition { get { return position; } set { position = value; changed(); } }
	}

	public class GridOptionsBehavior
	{
		private readonly Action changed;
		private DefaultBoolean allowAdd, allowDelete;
		private bool editable = true;
		internal GridOptionsBehavior(Action changed) { this.changed = changed; }
		public DefaultBoolean AllowAddRows { get { return allowAdd; } set { allowAdd = value; changed(); } }
		public DefaultBoolean AllowDeleteRows { get { return allowDelete; } set { allowDelete = value; changed(); } }
		public bool Editable { get { return editable; } set { editable = value; changed(); } }
		public bool AutoPopulateColumns { get; set; } = true;
	}

	public class GridColumnCollection : IEnumerable<GridColumn>
	{
		private readonly GridView view;
		private readonly DataGridView grid;

		internal GridColumnCollection(GridView view, DataGridView grid)
		{
			this.view = view;
			this.grid = grid;
		}

		public GridColumn Add()
		{
			var c = new GridColumn(view);
			// A column added here shows at once. In DevExpress, a column from Columns.Add stays
			// hidden (VisibleIndex -1) until Visible is set to true.
			grid.Columns.Add(c.Column);
			view.Fill();
			return c;
		}

		public IEnumerator<GridColumn> GetEnumerator()
		{
			return grid.Columns.Cast<DataGridViewColumn>().Select(c => c.Tag).OfType<GridColumn>().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	/// <summary>
	/// Shows the items of the DataSource list as DataGridView rows (each row's Tag is its item) and
	/// writes edited cells back into the items. The last row is the new item row when adding is
	/// allowed: editing it adds a new item to the list. Raises ValidatingEditor when an edited
	/// cell is left, CellValueChanged when its value is stored, RowCountChanged when an item is
	/// added or deleted.
	/// </summary>
	public class GridView
	{
		private readonly DataGridView grid;
		private IList list;
		private DataGridViewRow pending;
		private bool filling;

		internal GridView(DataGridView grid)
		{
			this.grid = grid;
			Columns = new GridColumnCollection(this, grid);
			OptionsView = new GridOptionsView(Update);
			OptionsBehavior = new GridOptionsBehavior(Update);
			grid.KeyDown += (s, e) => KeyDown?.Invoke(this, e);
			grid.CellBeginEdit += OnCellBeginEdit;
			// Mono raises no CellEndEdit when an edit is cancelled (Escape), but it removes the editing control
			// whenever an edit ends, committed or cancelled.
			grid.ControlRemoved += (s, e) => { if (!grid.IsCurrentCellInEditMode) Settle(); };
			grid.CurrentCellChanged += (s, e) => { if (pending != null && grid.CurrentCell?.OwningRow != pending) Settle(); };
			grid.CellValidating += OnCellValidating;
			grid.CellValueChanged += OnCellValueChanged;
			Update();
		}

		public GridColumnCollection Columns { get; }
		public GridOptionsView OptionsView { get; }
		public GridOptionsBehavior OptionsBehavior { get; }
		public event KeyEventHandler KeyDown;
		public event BaseContainerValidateEditorEventHandler ValidatingEditor;
		public event CellValueChangedEventHandler CellValueChanged;
		public event EventHandler RowCountChanged;

		public GridColumn FocusedColumn { get { return grid.CurrentCell?.OwningColumn.Tag as GridColumn; } }
		/// <summary>
		/// Gives the plain row index, including for the new item row, and -1 when there is no
		/// current cell. DevExpress uses the large negative handles GridControl.NewItemRowHandle
		/// and GridControl.InvalidRowHandle for these cases.
		/// </summary>
		public int FocusedRowHandle { get { return grid.CurrentCell == null ? -1 : grid.CurrentCell.RowIndex; } }

		public object GetRow(int rowHandle)
		{
			return rowHandle >= 0 && rowHandle < grid.Rows.Count ? grid.Rows[rowHandle].Tag : null;
		}

		public void DeleteSelectedRows()
		{
			if (list == null || OptionsBehavior.AllowDeleteRows == DefaultBoolean.False)
				return;
			var rows = grid.SelectedCells.Cast<DataGridViewCell>().Select(c => c.OwningRow)
				.Concat(grid.SelectedRows.Cast<DataGridViewRow>()).Where(r => r.Tag != null).Distinct().ToList();
			foreach (var row in rows)
			{
				list.Remove(row.Tag);
				grid.Rows.Remove(row);
			}
			if (rows.Count > 0)
				RowCountChanged?.Invoke(this, EventArgs.Empty);
			UpdateNewRow();
		}

		internal object DataSource { get { return list; } }

		internal void SetSource(object value)
		{
			// A source that is not an IList, such as a DataTable (an IListSource), leaves the grid
			// without rows in this stub, whereas DevExpress binds it.
			list = value as IList;
			Fill();
		}

		internal void Fill()
		{
			filling = true;
			try
			{
				grid.Rows.Clear();
				if (list != null && grid.Columns.Count > 0)
					foreach (var item in list)
					{
						var row = new DataGridViewRow { Tag = item };
						row.CreateCells(grid);
						foreach (var c in Columns)
							row.Cells[c.Column.Index].Value = Property(c)?.GetValue(item);
						grid.Rows.Add(row);
					}
				UpdateNewRow();
			}
			finally { filling = false; }
		}

		private PropertyDescriptor Property(GridColumn column)
		{
			return list == null || column == null ? null : ListBindingHelper.GetListItemProperties(list).Find(column.FieldName ?? string.Empty, false);
		}

		private void UpdateNewRow()
		{
			// NewItemRowPosition.Top acts like Bottom in this stub: the new item row is always the
			// last row. DevExpress shows it above the data rows.
			bool canAdd = list != null && grid.Columns.Count > 0 && OptionsBehavior.Editable
				&& OptionsBehavior.AllowAddRows != DefaultBoolean.False && OptionsView.NewItemRowPosition != NewItemRowPosition.None;
			bool has = grid.Rows.Count > 0 && grid.Rows[grid.Rows.Count - 1].Tag == null;
			if (canAdd && !has)
				grid.Rows.Add();
			else if (!canAdd && has)
				grid.Rows.RemoveAt(grid.Rows.Count - 1);
		}

		// Editing the new item row adds a new item, as the list's AddNew would.
		private void OnCellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
		{
			var row = grid.Rows[e.RowIndex];
			if (row.Tag != null || list == null)
				return;
			row.Tag = Activator.CreateInstance(ListBindingHelper.GetListItemType(list));
			pending = row;
			list.Add(row.Tag);
			RowCountChanged?.Invoke(this, EventArgs.Empty);
		}

		// When the edit of a new item ends: an item left empty is taken back; otherwise a new item row follows it.
		private void Settle()
		{
			var row = pending;
			pending = null;
			if (row != null && row.Index >= 0 && row.Cells.Cast<DataGridViewCell>().All(c => string.IsNullOrEmpty(Convert.ToString(c.Value))))
			{
				list.Remove(row.Tag);
				row.Tag = null;
				RowCountChanged?.Invoke(this, EventArgs.Empty);
			}
			UpdateNewRow();
		}

		private void OnCellValueChanged(object sender, DataGridViewCellEventArgs e)
		{
			if (filling || e.RowIndex < 0 || e.ColumnIndex < 0)
				return;
			var row = grid.Rows[e.RowIndex];
			var column = grid.Columns[e.ColumnIndex].Tag as GridColumn;
			var value = row.Cells[e.ColumnIndex].Value;
			if (value is DBNull)
				value = null;
			var property = Property(column);
			if (row.Tag != null && property != null && !property.IsReadOnly)
				property.SetValue(row.Tag, value == null || property.PropertyType.IsInstanceOfType(value) ? value : property.Converter.ConvertFrom(value));
			CellValueChanged?.Invoke(this, new CellValueChangedEventArgs(e.RowIndex, column, value));
		}

		private void OnCellValidating(object sender, DataGridViewCellValidatingEventArgs e)
		{
			if (ValidatingEditor == null || !grid.IsCurrentCellInEditMode)
				return;
			var cell = grid.Rows[e.RowIndex].Cells[e.ColumnIndex];
			if (!grid.IsCurrentCellDirty && Convert.ToString(cell.Value) == Convert.ToString(e.FormattedValue))
				return;
			var args = new BaseContainerValidateEditorEventArgs(e.FormattedValue);
			ValidatingEditor(this, args);
			cell.ErrorText = args.Valid ? string.Empty : args.ErrorText;
			e.Cancel = !args.Valid;
		}

		private void Update()
		{
			grid.ReadOnly = !OptionsBehavior.Editable;
			UpdateNewRow();
		}
	}
}
