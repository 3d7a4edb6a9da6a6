/*
 * Wraps the App Center SDK for the app's telemetry. Start registers Analytics and Crashes, tags
 * reports with the signed-in user name and stores the install id. Report sends Error and Critical
 * severities to Crashes.TrackError with user, connectivity and message properties. Warning goes
 * through Track as an analytics event named after the severity. Report and Track swallow every
 * exception, so a telemetry failure never reaches the caller.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TALDEVAN.Services.WebApi;
using TALDEVAN.Tools;

namespace TALDEVAN.Managers
{

    public class AppCenterManager
    {
        /// <summary>
        /// Stays null until Start has awaited the install id, and only Start sets it.
        /// </summary>
        public static Guid? InstallId
        {
            get;
            private set;
        }


        public enum Severity : int
        {
            Warning = 0,
            Error = 1,
            Critical = 2
        }

        public static void Report(Exception e, Severity severity = Severity.Warning)
        {
            try
            {
                if (severity == Severity.Critical || severity == Severity.Error)
                {
                    Crashes.TrackError(e, new Dictionary<string, string>() {
                        { "Severity", severity.ToString() },
                        { "UserName", AuthenticationService.Instance.UserName  },
                        { "IsOnline", App.IsOnline.ToString()},
                        { "ExceptionMessage", e.Message }
                    });
                }
                else
                {
                    // The full exception text travels as an event property, because a Warning
                    // never becomes a crash report.
                    Track(severity.ToString(), new Dictionary<string, string>()
                    {
                        { "Severity", severity.ToString() },
                        { "Exception", e.ToString() }
                    });
                }
            }
            catch (Exception) { }
        }

        public static void Track(string eventName, Dictionary<string, string> meta)
        {
            try
            {
                // This adds to the caller's own dictionary. If it already has an IsOnline key, Add
                // throws, the catch swallows it, and the event is not sent.
                meta.Add("IsOnline", App.IsOnline.ToString());
                Analytics.TrackEvent(eventName, meta);
            }
            catch (Exception) { }
        }

        public static async Task Start()
        {
            try
            {
                AppCenter.Start("android={ANDROID_APP_SECRET};ios={IOS_APP_SECRET};",
                    typeof(Analytics), typeof(Crashes));

                // The user id is read once here, so a later sign-in does not change it until Start
                // runs again.
                AppCenter.SetUserId(AuthenticationService.Instance.UserName);
                InstallId = await AppCenter.GetInstallIdAsync();
                Crashes.GetErrorAttachments = (ErrorReport report) =>
                {
                    return new[]{ErrorAttachmentLog.AttachmentWithText(AuthenticationService.Instance.UserName,"fake")};
                };

            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
                // Unlike Report and Track, a failed start is passed to the error handler and then
                // rethrown to the caller.
                throw e;
            }
        }
    }
}
