namespace Core.Events
{
    /// <summary>
    /// Static events of the device.
    /// </summary>
    public static class GeneralEvents
    {
        public delegate void GeneralEvent();

        /// <summary>
        /// The device's back key was pressed.
        /// </summary>
        public static event GeneralEvent SystemBackPressed;
        public static void SendSystemBackPressed()
        {
            if (SystemBackPressed != null)
            {
                SystemBackPressed();
            }
        }
    }
}
