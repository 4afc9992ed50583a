using System.Windows.Forms;

namespace KeyboardOverdrive.Common.Controls
{
    /// <summary>
    /// Text box editor of DataGridViewMultilineTextBoxCell, in which a value of several lines can
    /// be typed.
    /// </summary>
    public class DataGridViewMultilineTextBoxControl : DataGridViewTextBoxEditingControl
    {
        public DataGridViewMultilineTextBoxControl()
        {
            Multiline = true;
            AcceptsReturn = true;
        }
    }
}
