/*
 * Wraps the Xamarin Insights calls for identifying a user, reporting exceptions and tracking
 * pages. Each call becomes a no-op when no Insights API key is configured, so callers need no
 * checks of their own.
 */
using System;
using System.Collections.Generic;
using Xamarin;

namespace TALDEVAN.Managers
{
    public class InsightsManager
    {
        /// <summary>
        /// True only when the configured key has at least one non-whitespace character; every
        /// method below returns early otherwise.
        /// </summary>
        public static bool IsEnabled
        {
            get { return !string.IsNullOrWhiteSpace(ApiKeys.InsightsApiKey); }
        }

        public static void Identify(string id, Dictionary<string, string> meta)
        {
            if (!IsEnabled)
            {
                return;
            }

            Insights.Identify(id, meta);
        }

        /// <summary>
        /// Severity defaults to Warning when callers leave it out.
        /// </summary>
        public static void Report(Exception e, Insights.Severity severity = Insights.Severity.Warning)
        {
            if (!IsEnabled)
            {
                return;
            }

            Insights.Report(e, severity);
        }

        public static void Track(string pageId, Dictionary<string, string> meta)
        {
            if (!IsEnabled)
            {
                return;
            }

            Insights.Track(pageId, meta);
        }
    }
}
