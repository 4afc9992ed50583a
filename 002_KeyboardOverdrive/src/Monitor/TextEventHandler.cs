using System.Windows.Forms;

namespace KeyboardOverdrive.Monitor
{
    /// <summary>
    /// Text events handler
    /// </summary>
    /// <param name="sender">the sender of this event</param>
    /// <param name="args">the arguments for this event</param>
    public delegate void TextEventHandler(object sender, TextEventArgs args);
}
