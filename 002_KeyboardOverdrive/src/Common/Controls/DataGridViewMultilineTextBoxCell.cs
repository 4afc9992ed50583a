/*
 * Text-box grid cell that edits its value in a multiline text box four times the row's height,
 * moved upward when it would run past the bottom of the grid. The grid builds the control from
 * EditType and then calls PositionEditingControl, which sizes and places it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace KeyboardOverdrive.Common.Controls
{
    public class DataGridViewMultilineTextBoxCell : DataGridViewTextBoxCell
    {
        public override Type EditType
        {
            get
            {
                return typeof(DataGridViewMultilineTextBoxControl);
            }
        }

        public override bool Resizable
        {
            get
            {
                return true;
            }
        }

        public override void PositionEditingControl(bool setLocation, bool setSize, Rectangle cellBounds, Rectangle cellClip, DataGridViewCellStyle cellStyle, bool singleVerticalBorderAdded, bool singleHorizontalBorderAdded, bool isFirstDisplayedColumn, bool isFirstDisplayedRow)
        {
            Rectangle newCellBounds = cellBounds;
            // Example: a 22-pixel row gives an 88-pixel editor.
            newCellBounds.Height = newCellBounds.Height * 4;

            if (newCellBounds.Y + newCellBounds.Height > this.DataGridView.Height)
            {
                // Raises the box so its bottom meets the bottom of the visible cell; Y 300, height
                // 88, clip 22 gives Y 234.
                newCellBounds.Y = newCellBounds.Y - newCellBounds.Height + cellClip.Height;
            }

            // The enlarged rectangle is passed as both bounds and clip, so the panel is not cut to
            // the original cell.
            Rectangle ctlBounds = this.PositionEditingPanel(newCellBounds, newCellBounds, cellStyle, singleVerticalBorderAdded, singleHorizontalBorderAdded, isFirstDisplayedColumn, isFirstDisplayedRow);
            TextBox ctl = (TextBox)this.DataGridView.EditingControl;

            ctl.Multiline = true;
            ctl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            ctl.Location = new System.Drawing.Point(ctlBounds.X, ctlBounds.Y);
            ctl.Size = new Size(ctlBounds.Width, ctlBounds.Height);
        }
    }
}
