/*
 * Shows only the description as a short Android toast on the main activity. The type, title,
 * duration and context are ignored, and the returned task has already completed.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using TALDEVAN.Interfaces;

namespace TALDEVAN.Droid.Helpers
{
	public class ToastNotifier_Android : IToastNotifier
	{
		#region IToastNotifier implementation

		public Task<bool> Notify(ToastNotificationType type, string title, string description, TimeSpan duration, object context = null)
		{
			// This task is completed once the toast has been requested.
			var tcs = new TaskCompletionSource<bool>();
			Activity activity = (Activity)MainActivity.Instance;
			// A finishing activity gets no toast, but the task still reports true.
			if (!activity.IsFinishing)
			{
				Toast.MakeText(MainActivity.Instance, description, ToastLength.Short).Show();
			}
			tcs.TrySetResult(true);
			return tcs.Task;
		}

		public void HideAll()
		{
		}

		#endregion
	}
}
