/*
 * Grid cell type that has only a constructor and adds no behavior to DataGridViewCell.
 */
using System.Windows.Forms.Design;
using System.Windows.Forms;
using System.ComponentModel.Design;
using System.Drawing.Design;

namespace KeyboardOverdrive.Source.Common.Controls
{
    class DataGridViewSourcePanelCell : DataGridViewCell
    {
        public DataGridViewSourcePanelCell()
        {
        }
    }
}
