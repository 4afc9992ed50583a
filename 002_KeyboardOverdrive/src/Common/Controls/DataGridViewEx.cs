using System.Windows.Forms;

namespace KeyboardOverdrive.Common.Controls
{
    /// <summary>
    /// Grid that tells its DataGridViewDeviceTreeControl editors which devices to offer.
    /// </summary>
    public class DataGridViewEx : DataGridView
    {
        public bool UseAnalogDevices { get; set; }

        public bool UseDigitalDevices { get; set; }

        public bool HideGameControllerDevices { get; set; }

        /// <summary>
        /// Number of controller buttons offered. 0 until the first tree is built, which sets 32.
        /// </summary>
        public int ButtonCount { get; set; }
    }
}
