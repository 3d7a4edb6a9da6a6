using System;

namespace TALDEVAN
{
    /// <summary>
    /// Simple helper to return DateTimeOffset based on a number of unit
    /// </summary>
    public class ExpireDate
    {
        /// <summary>
        /// Recomputed from the current local time on every read, so each access gives a later
        /// moment. CacheInfinite is ten years ahead.
        /// </summary>
        public static DateTimeOffset CacheShortExpire    => DateTimeOffset.Now.AddMinutes(15);
        public static DateTimeOffset CacheStandardExpire => DateTimeOffset.Now.AddDays(15);
        public static DateTimeOffset CacheMaxExpire      => DateTimeOffset.Now.AddDays(90);
        public static DateTimeOffset CacheInfinite       => DateTimeOffset.Now.AddYears(10);
    }
}
