/*
 * The grid's masked text editor, whose text is the cell's value. The grid reads and writes that
 * text through EditingControlFormattedValue, styles the box with ApplyCellStyleToEditingControl,
 * and asks EditingControlWantsInputKey which keys the box keeps. Every text change, typed or set,
 * raises EditingControlValueChanged and marks the grid's current cell dirty so the edit gets
 * committed.
 */
using System;
using System.Windows.Forms;

namespace KeyboardOverdrive.Common.Controls
{
    /// <summary>
    /// Masked text editor of DataGridViewMaskedEditCell. The cell sets its mask, prompt and
    /// validating type; the text is the cell's value.
    /// </summary>
    public class DataGridViewMaskedEditControl : MaskedTextBox, IDataGridViewEditingControl
    {
        public DataGridView EditingControlDataGridView { get; set; }

        public int EditingControlRowIndex { get; set; }

        public bool EditingControlValueChanged { get; set; }

        public object EditingControlFormattedValue
        {
            get { return Text; }
            set { Text = value as string; }
        }

        public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
        {
            return Text;
        }

        public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
        {
            Font = dataGridViewCellStyle.Font;
            ForeColor = dataGridViewCellStyle.ForeColor;
            BackColor = dataGridViewCellStyle.BackColor;
        }

        /// <summary>
        /// Keeps the keys that move the caret inside the text.
        /// </summary>
        public bool EditingControlWantsInputKey(Keys key, bool dataGridViewWantsInputKey)
        {
            // Masking with KeyCode drops the modifier bits, so Shift+Left or Ctrl+Home is matched
            // like Left or Home.
            switch (key & Keys.KeyCode)
            {
                case Keys.Left:
                case Keys.Right:
                case Keys.Home:
                case Keys.End:
                case Keys.Delete:
                    return true;
                default:
                    // Any other key stays with the box only when the grid does not want it for
                    // moving between cells.
                    return !dataGridViewWantsInputKey;
            }
        }

        public void PrepareEditingControlForEdit(bool selectAll)
        {
            if (selectAll)
            {
                SelectAll();
            }
        }

        public bool RepositionEditingControlOnValueChange
        {
            get { return false; }
        }

        public Cursor EditingPanelCursor
        {
            get { return base.Cursor; }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            // Setting EditingControlFormattedValue at the start of an edit also comes through here
            // whenever it changes the text, so the flag can already be up before anything is
            // typed.
            EditingControlValueChanged = true;
            // The grid is null while the box is not attached to one, for example when the box is
            // used on its own as in the tests.
            if (EditingControlDataGridView != null)
            {
                EditingControlDataGridView.NotifyCurrentCellDirty(true);
            }
        }
    }
}
