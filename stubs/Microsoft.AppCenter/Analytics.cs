// Stand-in for Microsoft.AppCenter.Analytics (not served here): each event is kept by AppCenter.
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            AppCenter.Keep("event", name, properties);
    }
}
