namespace BrataLio.Xbox.ServiceAccess
{
    /// <summary>
    /// Provides some data used for the service layer
    /// </summary>
    public static class ServiceStartupInfo
    {
        static ServiceStartupInfo()
        {
            // Defaults to true, so skipping Initialize allows multiple hardware threads.
            AllowMultipleHardwareThreads = true;
        }
        /// <summary>
        /// Init the ServiceAccess library. Should be called once on the startup of the applications.
        /// </summary>
        /// <param name="allowMultipleHardwareThreads">If false, all completed callbacks will be called on the same hardware thread.</param>
        public static void Initialize(bool allowMultipleHardwareThreads)
        {
            AllowMultipleHardwareThreads = allowMultipleHardwareThreads;
        }

        public static bool AllowMultipleHardwareThreads { get; private set; }

        public static IRequestItem LastRequest { get; set; }
    }
}
