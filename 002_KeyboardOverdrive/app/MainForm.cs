/*
 * Builds the main window: a grid filling the form, with columns for a device input, a five-digit
 * delay, a date, a device output and notes.
 */
using System.Windows.Forms;
using KeyboardOverdrive.Common.Controls;

namespace KeyboardOverdrive
{
    /// <summary>
    /// Main window: one grid with a column of each kind that KeyboardOverdriveLib defines.
    /// </summary>
    public class MainForm : Form
    {
        public MainForm()
        {
            Text = "KeyboardOverdrive";
            ClientSize = new System.Drawing.Size(640, 400);

            DataGridViewEx grid = new DataGridViewEx();
            grid.Dock = DockStyle.Fill;
            // Tells the grid's device-tree editors to offer digital devices.
            grid.UseDigitalDevices = true;
            grid.Columns.Add(new DataGridViewDeviceTreeColumn { Name = "Input", HeaderText = "Input" });
            // Each 0 in the mask stands for a required digit, so the editor takes up to five
            // digits, such as 00250.
            grid.Columns.Add(new DataGridViewMaskedEditColumn { Name = "Delay", HeaderText = "Delay (ms)", Mask = "00000" });
            // Output must stay fourth, since a column inserted before it would move Output off
            // index 3.
            grid.Columns.Add(new DataGridViewDateTimeColumn { Name = "Date", HeaderText = "Date" });
            // DataGridViewDeviceTreeControl offers "Script" only at column index 3.
            grid.Columns.Add(new DataGridViewDeviceTreeColumn { Name = "Output", HeaderText = "Output" });
            grid.Columns.Add(new DataGridViewMultilineTextBoxColumn { Name = "Notes", HeaderText = "Notes" });
            Controls.Add(grid);
        }
    }
}
