using System.Windows.Forms;

namespace KeyboardOverdrive.Common.Controls
{
    /// <summary>
    /// Column whose cells pick a device input in a DataGridViewDeviceTreeControl.
    /// </summary>
    public class DataGridViewDeviceTreeColumn : DataGridViewColumn
    {
        public DataGridViewDeviceTreeColumn()
            : base(new DataGridViewDeviceTreeCell())
        {
        }

        /// <summary>
        /// When set, an input used in another row of this column is still offered.
        /// </summary>
        public bool AllowDuplicateInputs { get; set; }
    }
}
