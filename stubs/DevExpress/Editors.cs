// Stand-in for the DevExpress editors (repository items, editor buttons, HyperLinkEdit) that the grid
// stand-in shows as DataGridView columns, with only the members QBNeedles uses.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraEditors
{
    /// <summary>
    /// The sender of a RepositoryItemHyperLinkEdit's Click; EditValue is the clicked cell's value.
    /// </summary>
    public class HyperLinkEdit
    {
        public object EditValue { get; set; }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum ButtonPredefines
    {
        Ellipsis,
        Glyph
    }

    /// <summary>
    /// A button of a RepositoryItemButtonEdit.
    /// </summary>
    public class EditorButton
    {
        public ButtonPredefines Kind { get; set; }
        public Image Image { get; set; }
    }

    public class ButtonPressedEventArgs : EventArgs
    {
        public ButtonPressedEventArgs(EditorButton button)
        {
            Button = button;
        }

        public EditorButton Button { get; private set; }
    }

    public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);
}

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>
    /// An in-place editor of a grid column: makes the column's cells and answers a click on one.
    /// </summary>
    public abstract class RepositoryItem : System.ComponentModel.Component
    {
        internal abstract DataGridViewColumn CreateColumn(GridColumn column);

        internal abstract void OnCellClick(GridView view, GridColumn column);
    }

    /// <summary>
    /// A cell with a button (one Ellipsis button by default); a click raises ButtonClick.
    /// </summary>
    public class RepositoryItemButtonEdit : RepositoryItem
    {
        public List<EditorButton> Buttons { get; } = new List<EditorButton> { new EditorButton() };

        public event ButtonPressedEventHandler ButtonClick;

        internal override DataGridViewColumn CreateColumn(GridColumn column)
        {
            // A column without a field shows its caption, or "...", on every button.
            DataGridViewButtonColumn col = new DataGridViewButtonColumn();
            col.Text = string.IsNullOrEmpty(column.Caption) ? "..." : column.Caption;
            col.UseColumnTextForButtonValue = string.IsNullOrEmpty(column.FieldName);
            return col;
        }

        internal override void OnCellClick(GridView view, GridColumn column)
        {
            ButtonClick?.Invoke(this, new ButtonPressedEventArgs(Buttons[0]));
        }
    }

    /// <summary>
    /// A check box cell for a bool property: a click writes the row at once, then raises CheckedChanged.
    /// </summary>
    public class RepositoryItemCheckEdit : RepositoryItem
    {
        public event EventHandler CheckedChanged;

        internal override DataGridViewColumn CreateColumn(GridColumn column)
        {
            return new DataGridViewCheckBoxColumn();
        }

        internal override void OnCellClick(GridView view, GridColumn column)
        {
            view.SetFocusedRowCellValue(column.FieldName, !Convert.ToBoolean(view.GetFocusedRowCellValue(column.FieldName)));
            CheckedChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A link cell; a click raises Click with a HyperLinkEdit sender.
    /// </summary>
    public class RepositoryItemHyperLinkEdit : RepositoryItem
    {
        public event EventHandler Click;

        internal override DataGridViewColumn CreateColumn(GridColumn column)
        {
            return new DataGridViewLinkColumn();
        }

        internal override void OnCellClick(GridView view, GridColumn column)
        {
            Click?.Invoke(new HyperLinkEdit() { EditValue = view.GetFocusedRowCellValue(column.FieldName) }, EventArgs.Empty);
        }
    }
}
