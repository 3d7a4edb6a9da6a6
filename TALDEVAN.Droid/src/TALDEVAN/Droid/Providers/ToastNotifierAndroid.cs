/*
 * Android toast notifier that shows only the description as a short toast on the main activity.
 * Any failure is reported to AppCenterManager as critical, and false is returned instead of
 * throwing.
 */
using TALDEVAN.Interfaces;
using System;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(TALDEVAN.Droid.Providers.ToastNotifierAndroid))]

namespace TALDEVAN.Droid.Providers
{
	public class ToastNotifierAndroid : IToastNotifier
    {
		public async Task<bool> Notify(ToastNotificationType type, string title, string description, TimeSpan duration, object context = null)
		{
			try
			{
				// No toast is shown while the activity is finishing, but the call still returns
				// true.
				if (!MainActivity.Instance.IsFinishing)
                	Android.Widget.Toast.MakeText(MainActivity.Instance, description, Android.Widget.ToastLength.Short).Show();

				return true;
			}
			catch (Exception ex)
			{
                TALDEVAN.Managers.AppCenterManager.Report(ex, TALDEVAN.Managers.AppCenterManager.Severity.Critical);
				return false;
			}
        }

        public void HideAll()
        {
        }
	}
}
