using TALDEVAN.Tools;
using Xamarin.Forms;

namespace TALDEVAN.Services
{
    /// <summary>
    /// Represents a navigation item.
    /// </summary>
    public class NavigationItem
    {
        /// <summary>
        /// Parameter to be passed alog navigation.
        /// </summary>
        public object Parameter { get; set; }

        /// <summary>
        /// Current page the navigation is comming from.
        /// </summary>
        public string SourcePageKey { get; set; }

        /// <summary>
        /// Page to navigate to.
        /// </summary>
        public string TargetPageKey { get; set; }

        /// <summary>
        /// Inializes  a new instance of an item.
        /// </summary>
        /// <param name="sourcePageKey">Current page the navigation is comming from.</param>
        /// <param name="targetPageKey">Page to navigate to.</param>
        /// <param name="parameter">Parameter to be passed alog navigation (optional).</param>
        public NavigationItem(string sourcePageKey, string targetPageKey, object parameter = null)
        {
            // Values are stored exactly as given, with no checks, so null or empty page keys are
            // accepted and must be handled by whoever reads this item.
            SourcePageKey = sourcePageKey;
            TargetPageKey = targetPageKey;
            // Parameter stays null when the caller omits it, so consumers must treat null as "no
            // value passed".
            Parameter = parameter;
        }
    }
}
