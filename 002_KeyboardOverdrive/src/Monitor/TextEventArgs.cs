using System;
using System.Windows.Forms;

namespace KeyboardOverdrive.Monitor
{
    /// <summary>
    /// Text event arguments
    /// </summary>
    public class TextEventArgs : EventArgs
    {
        /// <summary>
        /// Text string
        /// </summary>
        public string Text;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="text">Text</param>
        public TextEventArgs(string text)
        {
            // Text is a public field and can be changed by any handler after the event is raised.
            Text = text;
        }
    }
}
