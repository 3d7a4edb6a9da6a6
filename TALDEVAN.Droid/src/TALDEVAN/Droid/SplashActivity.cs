/*
 * Launcher activity that shows the splash theme and immediately starts MainActivity; because
 * NoHistory is set, it is not kept on the back stack. Orientation and screen-size changes are
 * declared as handled, so Android calls OnConfigurationChanged instead of recreating the activity,
 * and that handler pins phones to portrait and tablets to landscape through LockRotation.
 */
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace TALDEVAN.Droid
{
    [Activity(Theme = "@style/Theme.Splash", Name = "com.dravario.ESP.SplashActivity", Icon = "@mipmap/icon", Label = "ESP Capture", MainLauncher = true, NoHistory = true, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
    public class SplashActivity : Activity {
        protected override void OnCreate(Bundle bundle) {
            base.OnCreate(bundle);
            // Finish is not called; NoHistory drops this activity once MainActivity covers it.
            StartActivity(typeof(MainActivity));
        }

        public override void OnConfigurationChanged(Configuration newConfig) {
            base.OnConfigurationChanged(newConfig);

            // The request depends only on the device idiom, not on the new orientation. A phone
            // turned to landscape is sent back to portrait, and a tablet held in portrait is
            // turned to landscape. Other orientations and idioms leave the request unchanged.
            switch (newConfig.Orientation) {
                case Orientation.Portrait:
                    switch (Xamarin.Forms.Device.Idiom) {
                        case Xamarin.Forms.TargetIdiom.Phone:
                            LockRotation(Orientation.Portrait);
                            break;
                        case Xamarin.Forms.TargetIdiom.Tablet:
                            LockRotation(Orientation.Landscape);
                            break;
                    }
                    break;
                case Orientation.Landscape:
                    switch (Xamarin.Forms.Device.Idiom) {
                        case Xamarin.Forms.TargetIdiom.Phone:
                            LockRotation(Orientation.Portrait);
                            break;
                        case Xamarin.Forms.TargetIdiom.Tablet:
                            LockRotation(Orientation.Landscape);
                            break;
                    }
                    break;
            }
        }

        private void LockRotation(Orientation orientation) {
            // Values other than Portrait and Landscape leave RequestedOrientation as it was.
            switch (orientation) {
                case Orientation.Portrait:
                    RequestedOrientation = ScreenOrientation.Portrait;
                    break;
                case Orientation.Landscape:
                    RequestedOrientation = ScreenOrientation.Landscape;
                    break;
            }
        }
    }
}
