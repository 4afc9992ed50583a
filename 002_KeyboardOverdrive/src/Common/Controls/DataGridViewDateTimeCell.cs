/*
 * A text-box grid cell whose editor is a DataGridViewDateTimeControl, shown as a fixed 170 by 188
 * pixel panel instead of being sized to the cell. PositionEditingControl works out that panel's
 * bounds and places the grid's editing control there with a single border.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace KeyboardOverdrive.Common.Controls
{
    public class DataGridViewDateTimeCell : DataGridViewTextBoxCell
    {
        public override Type EditType
        {
            get
            {
                // Return the type of the editing control that DataGridViewDateTimeCell uses.
                return typeof(DataGridViewDateTimeControl);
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
            Rectangle bounds = cellBounds;
            bounds.Height = 188;
            bounds.Width = 170;
            // If the panel would run past the grid's height, it opens upward with its bottom level
            // with the cell's bottom. For example, a cell at Y 300 with a clip height of 22 in a
            // 400-high grid gives Y = 300 - 188 + 22 = 134, so the panel ends at 322.
            if (bounds.Y + bounds.Height > DataGridView.Height)
            {
                bounds.Y = bounds.Y - bounds.Height + cellClip.Height;
            }
            Rectangle newBounds = PositionEditingPanel(bounds, bounds, cellStyle, singleVerticalBorderAdded, singleHorizontalBorderAdded, isFirstDisplayedColumn, isFirstDisplayedRow);
            
            UserControl editor = (UserControl)DataGridView.EditingControl;
            editor.BorderStyle = BorderStyle.FixedSingle;
            editor.Location = new Point(newBounds.X, newBounds.Y);
            editor.Size = new Size(newBounds.Width, newBounds.Height);
        }
    }
}
