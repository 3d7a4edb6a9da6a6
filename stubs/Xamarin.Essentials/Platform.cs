// Stand-in for Xamarin.Essentials.Platform (Android): the stand-in's device APIs work on this machine
// without an activity, and it grants permissions when they are asked for, so no answer is ever pending.
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Activity activity, Bundle bundle)
        {
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}
