using System;
using System.Windows.Forms;

namespace KeyboardOverdrive.Monitor
{
    /// <summary>
    /// Exception event arguments
    /// </summary>
    public class ExceptionEventArgs : EventArgs
    {
        /// <summary>
        /// Source exception
        /// </summary>
        public Exception SourceException;

        /// <summary>
        /// Source arguments
        /// </summary>
        public EventArgs SourceArgs;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="args">Source args</param>
        /// <param name="ex">Error exception</param>
        public ExceptionEventArgs(EventArgs args, Exception ex)
        {
            // Keeps the arguments of the event that was being handled when ex was thrown, so a
            // listener can tell which event failed.
            SourceArgs = args;
            SourceException = ex;
        }
    }
}
