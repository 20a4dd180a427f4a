// Stand-in for the DevExpress grid (GridControl, GridView, GridColumn), built on WinForms' DataGridView with
// only the members QBNeedles uses.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
    /// <summary>
    /// Hosts the DataGridView of its MainView and passes the data source to it.
    /// </summary>
    public class GridControl : Control
    {
        private GridView mainView;
        private object dataSource;

        /// <summary>
        /// The view that shows the data; its DataGridView fills this control.
        /// </summary>
        public GridView MainView
        {
            get { return mainView; }
            set
            {
                if (mainView != null)
                    Controls.Remove(mainView.Grid);
                mainView = value;
                if (mainView != null)
                {
                    mainView.Grid.Dock = DockStyle.Fill;
                    Controls.Add(mainView.Grid);
                    mainView.SetDataSource(dataSource);
                }
            }
        }

        /// <summary>
        /// The rows: a list whose item properties the columns name by FieldName.
        /// </summary>
        public object DataSource
        {
            get { return dataSource; }
            set
            {
                dataSource = value;
                if (mainView != null)
                    mainView.SetDataSource(value);
            }
        }

        /// <summary>
        /// Shows the list again after items were added, removed or changed.
        /// </summary>
        public void RefreshDataSource()
        {
            if (mainView != null)
                mainView.SetDataSource(dataSource);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (mainView != null)
                mainView.BuildColumns();
        }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    /// <summary>
    /// A grid column bound by FieldName to a property of the rows, shown with its ColumnEdit if set.
    /// </summary>
    public class GridColumn
    {
        public string FieldName { get; set; }
        public string Caption { get; set; }
        public RepositoryItem ColumnEdit { get; set; }
        public bool Visible { get; set; } = true;
        public int Width { get; set; } = 100;
    }

    /// <summary>
    /// The columns of a GridView, in display order.
    /// </summary>
    public class GridColumnCollection : List<GridColumn>
    {
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    /// <summary>
    /// The table view of a GridControl: a DataGridView whose columns come from Columns. Clicking a check cell
    /// writes the row's bool property and raises CheckedChanged, a button cell raises ButtonClick and a link
    /// cell raises Click, each with the clicked row focused.
    /// </summary>
    public class GridView : System.ComponentModel.Component
    {
        internal readonly DataGridView Grid = new DataGridView();
        private bool columnsBuilt;

        public GridColumnCollection Columns { get; } = new GridColumnCollection();

        /// <summary>
        /// Raised when the selected rows change.
        /// </summary>
        public event DevExpress.Data.SelectionChangedEventHandler SelectionChanged;

        public GridView()
        {
            Grid.AutoGenerateColumns = false;
            Grid.AllowUserToAddRows = false;
            Grid.AllowUserToDeleteRows = false;
            Grid.RowHeadersVisible = false;
            Grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            Grid.MultiSelect = false;
            Grid.DataError += (s, e) => { e.ThrowException = false; };
            Grid.CellClick += Grid_CellClick;
            Grid.SelectionChanged += (s, e) => SelectionChanged?.Invoke(this, new DevExpress.Data.SelectionChangedEventArgs());
        }

        internal void SetDataSource(object value)
        {
            // Binding again, rather than resetting, is what makes Mono's DataGridView map the columns.
            BuildColumns();
            // A list that shrank below the current row must tell its binding first, or Mono throws.
            if (value != null)
                ((CurrencyManager)Grid.BindingContext[value]).Refresh();
            Grid.DataSource = null;
            Grid.DataSource = value;
        }

        internal void BuildColumns()
        {
            if (columnsBuilt)
                return;
            columnsBuilt = true;
            foreach (GridColumn col in Columns)
            {
                DataGridViewColumn dgvCol = col.ColumnEdit != null ? col.ColumnEdit.CreateColumn(col) : new DataGridViewTextBoxColumn();
                dgvCol.DataPropertyName = col.FieldName;
                dgvCol.HeaderText = col.Caption;
                dgvCol.Width = col.Width;
                dgvCol.Visible = col.Visible;
                dgvCol.ReadOnly = true;
                dgvCol.Tag = col;
                Grid.Columns.Add(dgvCol);
            }
        }

        private void Grid_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
                return;
            GridColumn col = (GridColumn)Grid.Columns[e.ColumnIndex].Tag;
            if (col.ColumnEdit != null)
            {
                Grid.CurrentCell = Grid[e.ColumnIndex, e.RowIndex];
                col.ColumnEdit.OnCellClick(this, col);
            }
        }

        /// <summary>
        /// Value of a property of the focused row's item, or null without a focused row.
        /// </summary>
        public object GetFocusedRowCellValue(string fieldName)
        {
            object row = Grid.CurrentRow == null ? null : Grid.CurrentRow.DataBoundItem;
            return row == null ? null : row.GetType().GetProperty(fieldName).GetValue(row, null);
        }

        /// <summary>
        /// Writes a property of the focused row's item and shows the new value.
        /// </summary>
        public void SetFocusedRowCellValue(string fieldName, object value)
        {
            object row = Grid.CurrentRow == null ? null : Grid.CurrentRow.DataBoundItem;
            if (row == null)
                return;
            row.GetType().GetProperty(fieldName).SetValue(row, value, null);
            Grid.InvalidateRow(Grid.CurrentRow.Index);
        }

        /// <summary>
        /// Index of the focused row in the data source (the grid is not sorted), or -1.
        /// </summary>
        public int GetFocusedDataSourceRowIndex()
        {
            return Grid.CurrentRow == null ? -1 : Grid.CurrentRow.Index;
        }

        /// <summary>
        /// Check cells write their row at once, so these only end an edit in progress.
        /// </summary>
        public void PostEditor()
        {
            Grid.EndEdit();
        }

        public void CloseEditor()
        {
            Grid.EndEdit();
        }

        public void UpdateCurrentRow()
        {
            Grid.EndEdit();
        }
    }
}
