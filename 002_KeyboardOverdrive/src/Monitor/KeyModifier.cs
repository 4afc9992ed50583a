namespace KeyboardOverdrive.Monitor
{
    /// <summary>
    /// Key modifier for key events
    /// </summary>
    public enum KeyModifier
    {
        /// <summary>
        /// Shift modifier
        /// </summary>
        Shift = 0x00010000,
        /// <summary>
        /// Ctrl modifier
        /// </summary>
        Control = 0x00020000,
        /// <summary>
        /// Alt modifier
        /// </summary>
        Alt = 0x00040000,
        /// <summary>
        /// Windows modifier
        /// </summary>
        System = 0x00080000
    }
}
