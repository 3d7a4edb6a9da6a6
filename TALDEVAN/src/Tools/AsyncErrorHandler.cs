/*
 * Reports the given exception through AppCenterManager at critical severity, then logs its message
 * as an info-level "ErrorHandling" event.
 */
using System;
using TALDEVAN.Framework;
using TALDEVAN.Managers;
using TALDEVAN.Services.WebApi;

namespace TALDEVAN.Tools
{
    public static class AsyncErrorHandler
    {
        public static void HandleException(Exception exception)
        {
            AppCenterManager.Report(exception, AppCenterManager.Severity.Critical);
            LogManager.Instance.TrackEvent("ErrorHandling", exception.Message, exception, LogLevel.Info);
        }
    }
}
