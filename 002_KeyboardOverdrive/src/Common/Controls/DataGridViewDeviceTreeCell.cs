using System;
using System.Drawing;
using System.Windows.Forms;

namespace KeyboardOverdrive.Common.Controls
{
    /// <summary>
    /// Text cell edited in a DataGridViewDeviceTreeControl, shown as a box taller than the cell.
    /// It paints its own text, since a DataGridViewCell draws no value of its own.
    /// </summary>
    public class DataGridViewDeviceTreeCell : DataGridViewCell
    {
        public override Type EditType
        {
            get { return typeof(DataGridViewDeviceTreeControl); }
        }

        public override Type ValueType
        {
            get { return typeof(string); }
        }

        public override Type FormattedValueType
        {
            get { return typeof(string); }
        }

        public override void PositionEditingControl(bool setLocation, bool setSize, Rectangle cellBounds, Rectangle cellClip, DataGridViewCellStyle cellStyle, bool singleVerticalBorderAdded, bool singleHorizontalBorderAdded, bool isFirstDisplayedColumn, bool isFirstDisplayedRow)
        {
            // The tree gets 200 pixels, opening upward when it would pass the grid's bottom edge.
            Rectangle bounds = new Rectangle(cellBounds.X, cellBounds.Y, cellBounds.Width, 200);
            if (bounds.Bottom > DataGridView.Height)
            {
                bounds.Y = Math.Max(0, cellBounds.Bottom - bounds.Height);
            }
            base.PositionEditingControl(setLocation, setSize, bounds, bounds, cellStyle, singleVerticalBorderAdded, singleHorizontalBorderAdded, isFirstDisplayedColumn, isFirstDisplayedRow);
        }

        /// <summary>
        /// Hides the tree when the edit ends, so the cell's value shows again. Mono's grid leaves the
        /// editor of a DataGridViewCell shown otherwise; Windows shows it again on the next edit.
        /// </summary>
        public override void DetachEditingControl()
        {
            DataGridView.EditingControl.Visible = false;
            base.DetachEditingControl();
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            bool selected = (cellState & DataGridViewElementStates.Selected) != 0;
            using (SolidBrush brush = new SolidBrush(selected ? cellStyle.SelectionBackColor : cellStyle.BackColor))
            {
                graphics.FillRectangle(brush, cellBounds);
            }
            PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
            TextRenderer.DrawText(graphics, formattedValue as string, cellStyle.Font, cellBounds, selected ? cellStyle.SelectionForeColor : cellStyle.ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }
    }
}
