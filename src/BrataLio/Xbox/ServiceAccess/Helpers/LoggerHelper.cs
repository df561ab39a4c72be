namespace BrataLio.Xbox.ServiceAccess.Helpers
{
    /// <summary>
    /// Static log facade: nothing is logged until Start sets Current, and the base class discards
    /// every message.
    /// </summary>
    public class LoggerHelper
    {
        /// <summary>
        /// Gets or sets the current.
        /// </summary>
        /// <value>The current.</value>
        public static LoggerHelper Current { get; set; }
        /// <summary>
        /// Starts this instance.
        /// </summary>
        public static void Start()
        {
            // Start always installs a plain LoggerHelper whose hooks do nothing, replacing
            // whatever Current held before.
            Current = new LoggerHelper();
            Current.OnStart();
        }
        /// <summary>
        /// Verboses the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void Verbose(string message)
        {
            // Before Start, or after Current is set to null, the call is silently dropped.
            if (Current != null)
            {
                Current.OnVerbose(message);
            }
        }
        /// <summary>
        /// Debugs the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void Debug(string message)
        {
            if (Current != null)
            {
                Current.OnDebug(message);
            }
        }
        /// <summary>
        /// Infoes the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void Info(string message)
        {
            if (Current != null)
            {
                Current.OnInfo(message);
            }
        }
        /// <summary>
        /// Warnings the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void Warning(string message)
        {
            if (Current != null)
            {
                Current.OnWarning(message);
            }
        }
        /// <summary>
        /// Errors the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void Error(string message)
        {
            if (Current != null)
            {
                Current.OnError(message);
            }
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnVerbose(string message)
        {
        }

        public virtual void OnDebug(string message)
        {
        }

        public virtual void OnInfo(string message)
        {
        }

        public virtual void OnWarning(string message)
        {
        }

        public virtual void OnError(string message)
        {
        }
    }
}
