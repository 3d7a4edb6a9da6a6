/*
 * Switches MainActivity between locked portrait and landscape for shared code. SetLandscape sets
 * the activity's IsRotationEnabled flag before requesting landscape, and SetPortrait clears it
 * after requesting portrait.
 */
using TALDEVAN.Interfaces;
using Android.Content.PM;
using TALDEVAN.Framework;

[assembly: Xamarin.Forms.Dependency(typeof(TALDEVAN.Droid.Providers.OrientationService))]

namespace TALDEVAN.Droid.Providers
{
    public class OrientationService : SingletonBase<OrientationService>, IOrientationService
    {
        public void SetLandscape()
        {
            var activity = MainActivity.Instance;
            
            activity.IsRotationEnabled = true;
            activity.RequestedOrientation = ScreenOrientation.Landscape;

        }

        public void SetPortrait()
        {
            var activity = MainActivity.Instance;

            activity.RequestedOrientation = ScreenOrientation.Portrait;

            activity.IsRotationEnabled = false;
        }
    }
}
