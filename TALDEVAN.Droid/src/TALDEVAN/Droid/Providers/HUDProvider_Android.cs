/*
 * Shows and hides a modal AndHUD overlay with a black mask over MainActivity.Instance. Every
 * method moves its work to the main thread and does nothing when the activity is finishing, so
 * callers on background threads can use it.
 */
using AndroidHUD;
using Android.App;
using Android.Content;
using TALDEVAN.Interfaces;
using TALDEVAN.Tools;
using System;

[assembly: Xamarin.Forms.Dependency(typeof(TALDEVAN.Droid.Providers.HUDProvider_Android))]

namespace TALDEVAN.Droid.Providers
{
    public class HUDProvider_Android : IHUDProvider
    {
        public void DisplayProgress(string message)
        {
            TaskHelper.RunOnMainThread(() =>
            {
                var activity = MainActivity.Instance;

                if (activity.IsFinishing)
                {
                    return;
                }

                AndHUD.Shared.Show(activity, message, -1, MaskType.Black);
            });
        }

        public void DisplaySuccess(string message)
        {
            TaskHelper.RunOnMainThread(() =>
            {
                var activity = MainActivity.Instance;

                if (activity.IsFinishing)
                {
                    return;
                }

                // Success and error messages close themselves after one second; progress stays up
                // until Dismiss is called.
                AndHUD.Shared.ShowSuccess(activity, message, MaskType.Black, TimeSpan.FromSeconds(1));
            });
        }

        public void DisplayError(string message)
        {
            TaskHelper.RunOnMainThread(() =>
            {
                var activity = MainActivity.Instance;

                if (activity.IsFinishing)
                {
                    return;
                }

                AndHUD.Shared.ShowError(activity, message, MaskType.Black, TimeSpan.FromSeconds(1));
            });
        }

        public void Dismiss()
        {
            TaskHelper.RunOnMainThread(() =>
            {
                var activity = MainActivity.Instance;

                if (activity.IsFinishing)
                {
                    return;
                }

                // Dismisses only when a dialog exists and is currently showing, so calling Dismiss
                // with nothing on screen does nothing.
                if (AndHUD.Shared.CurrentDialog != null && AndHUD.Shared.CurrentDialog.IsShowing)
                {
                    AndHUD.Shared.Dismiss(activity);
                }
            });
        }
    }
}
