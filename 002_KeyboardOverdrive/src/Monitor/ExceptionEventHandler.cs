using System;
using System.Windows.Forms;

namespace KeyboardOverdrive.Monitor
{
    /// <summary>
    /// Exception event handler
    /// </summary>
    /// <param name="sender">the sender of this event</param>
    /// <param name="args">the arguments for the event</param>
    public delegate void ExceptionEventHandler(object sender, ExceptionEventArgs args);
}
