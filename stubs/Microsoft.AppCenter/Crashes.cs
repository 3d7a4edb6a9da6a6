// Stand-in for Microsoft.AppCenter.Crashes (not served here): handled errors and the app's crash
// (with the app's error attachments) are kept by AppCenter.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Crashes
{
    public delegate IEnumerable<ErrorAttachmentLog> GetErrorAttachmentsCallback(ErrorReport report);

    public class ErrorReport
    {
        internal ErrorReport(Exception exception) => StackTrace = exception.ToString();

        public string StackTrace { get; }
    }

    public class ErrorAttachmentLog
    {
        public string FileName { get; private set; }

        public string Text { get; private set; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName) =>
            new ErrorAttachmentLog { Text = text, FileName = fileName };
    }

    public static class Crashes
    {
        static bool _tracking;

        public static GetErrorAttachmentsCallback GetErrorAttachments { get; set; }

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments) =>
            AppCenter.Keep("error", exception + Attached(attachments), properties);

        internal static void TrackCrashes()
        {
            if (_tracking)
                return;
            _tracking = true;
            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
            {
                var report = new ErrorReport((Exception)e.ExceptionObject);
                // The callback runs inside the unhandled-exception handler as the app dies, unlike
                // App Center, which asks for attachments when it processes the crash on the next
                // start.
                AppCenter.Keep("crash", report.StackTrace + Attached(GetErrorAttachments?.Invoke(report)), null);
            };
        }

        static string Attached(IEnumerable<ErrorAttachmentLog> attachments) =>
            string.Concat((attachments ?? Enumerable.Empty<ErrorAttachmentLog>()).Select(a => $"{Environment.NewLine}  attachment {a.FileName}: {a.Text}"));
    }
}
