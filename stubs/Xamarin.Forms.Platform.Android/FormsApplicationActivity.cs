// Stand-in for FormsApplicationActivity of Xamarin.Forms.Platform.Android: hosts the Forms application;
// the activity's start, pause and resume become the app's start, sleep and resume.
using Android.App;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsApplicationActivity : Activity
    {
        Xamarin.Forms.Application _application;
        bool _started;
        bool _sleeping;

        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            _application = application;
            Xamarin.Forms.Application.SetCurrentApplication(application);
            ConsoleScreen.Activity = this;
            if (_started)
                application.SendStart();
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!_started)
                _application?.SendStart();
            _started = true;
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (_sleeping)
                _application?.SendResume();
            _sleeping = false;
        }

        protected override void OnPause()
        {
            _application?.SendSleep();
            _sleeping = true;
            base.OnPause();
        }

        public override void OnBackPressed()
        {
            if (!ConsoleScreen.SendBackButtonPressed())
                base.OnBackPressed();
        }
    }
}
