namespace GenLib
{
    using GenLib.ElvoRix;

    /// <summary>
    /// generic events.
    /// </summary>
    public class Events
    {
        #region ApplicationClose
        /// <summary>
        /// event: ApplicationClose()
        /// </summary>
        public static event CloseApplicationDelegate ApplicationClose;

        /// <summary>
        /// Closing the application.
        /// </summary>
        public static void OnApplicationClose()
        {
            // Flags are set before raising the event so handlers already see ApplicationClosing as
            // true.
            piSystem.CloseForms = true;
            ApplicationClosing = true;

            // Just raise the event for consumers who have been given /
            // have registered their hook to this event
            if (ApplicationClose != null)
            {
                // Each callback
                ApplicationClose();
            }
        }

        //Delegate used by the event
        public delegate void CloseApplicationDelegate();

        /// <summary>
        /// return if the application is exiting
        /// </summary>
        public static bool ApplicationClosing
        {
            get
            {
                // Lock keeps the flag read and write consistent across threads.
                lock (_oACLock)
                {
                    return _bApplicationClosing;
                }
            }
            set
            {
                lock (_oACLock)
                {
                    _bApplicationClosing = value;
                }
            }
        }
        private static bool _bApplicationClosing = false;
        private static readonly object _oACLock = new object();
        #endregion
    }
}
