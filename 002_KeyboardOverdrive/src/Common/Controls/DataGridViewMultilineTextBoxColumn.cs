/*
 * A grid column whose template cell is a DataGridViewMultilineTextBoxCell, so new cells are that
 * type.
 */
using System.Windows.Forms;

namespace KeyboardOverdrive.Common.Controls
{
    public class DataGridViewMultilineTextBoxColumn : DataGridViewColumn
    {
        public DataGridViewMultilineTextBoxColumn()
            : base(new DataGridViewMultilineTextBoxCell())
        {
        }
    }
}
