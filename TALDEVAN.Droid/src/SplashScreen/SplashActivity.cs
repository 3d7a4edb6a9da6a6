/*
 * Acts as the app's portrait launcher screen: on creation it immediately starts the main activity,
 * and because it is declared with NoHistory it leaves the back stack once hidden. It also handles
 * orientation changes itself and locks rotation by device idiom: phones stay in portrait either
 * way, while tablets are locked to whichever orientation they have just turned to.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Views;

namespace SplashScreen
{
    /// <summary>
    /// ConfigurationChanges lists orientation and screen size, so these changes reach
    /// OnConfigurationChanged instead of recreating the activity.
    /// </summary>
    [Activity(Theme = "@style/Theme.Splash", Label = "ESP Validate", Icon = ("@drawable/icon"), MainLauncher = true, NoHistory = true, ScreenOrientation = ScreenOrientation.Portrait
        , ConfigurationChanges =
            ConfigChanges.Orientation |
            ConfigChanges.ScreenSize
        )]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // The splash is not finished explicitly; NoHistory removes it once the main activity
            // covers it.
            StartActivity (typeof (TALDEVAN.Droid.MainActivity));
        }

        public override void OnConfigurationChanged (Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged (newConfig);
            // Square or undefined orientations match no case and leave the requested orientation
            // as it was.
            switch (newConfig.Orientation)
            {
                case Orientation.Portrait:
                    switch (Xamarin.Forms.Device.Idiom)
                    {
                        case Xamarin.Forms.TargetIdiom.Phone:
                            LockRotation(Orientation.Portrait);
                            break;
                        case Xamarin.Forms.TargetIdiom.Tablet:
                            LockRotation (Orientation.Portrait);
                            break;
                    }
                    break;
                case Orientation.Landscape:
                    switch (Xamarin.Forms.Device.Idiom)
                    {
                        case Xamarin.Forms.TargetIdiom.Phone:
                            // A phone turned to landscape is requested back to portrait, while a
                            // tablet keeps landscape below.
                            LockRotation(Orientation.Portrait);
                            break;
                        case Xamarin.Forms.TargetIdiom.Tablet:
                            LockRotation (Orientation.Landscape);
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Maps only Portrait and Landscape to a requested screen orientation; any other value
        /// changes nothing.
        /// </summary>
        private void LockRotation(Android.Content.Res.Orientation orientation)
        { 
            switch (orientation) 
            { 
                case Android.Content.Res.Orientation.Portrait: 
                    RequestedOrientation = ScreenOrientation.Portrait; break; 
                case Android.Content.Res.Orientation.Landscape: 
                    RequestedOrientation = ScreenOrientation.Landscape; break; 
            } 
        }
    }
}
