namespace TALDEVAN.Managers
{
    /// <summary>
    /// Levels are ordered, so None &lt; Info &lt; Full can be compared numerically.
    /// </summary>
    public enum LogLevel
    {
        None,
        /// <summary>
        /// Main service events will be logged.
        /// </summary>
        Info,
        /// <summary>
        /// Intensive logging, count on performance penalties (might be used for troubleshooting)
        /// </summary>
        Full
    }
}
