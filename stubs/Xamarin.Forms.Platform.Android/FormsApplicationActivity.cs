// Stand-in for FormsApplicationActivity of Xamarin.Forms.Platform.Android: hosts the Forms application;
// the activity's start, pause and resume become the app's start, sleep and resume.
using System;
using System.Collections.Generic;
using System.Reflection;
using Android.App;
using Xamarin.Forms.Internals;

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
            // As Android's platform does, a new main page starts a new navigation: the old one's modals go.
            application.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Xamarin.Forms.Application.MainPage))
                    ModalStack(application).Clear();
            };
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

        /// <summary>The modals Forms keeps for an application without a platform.</summary>
        static List<Page> ModalStack(Xamarin.Forms.Application application) =>
            ((Lazy<List<Page>>)typeof(NavigationProxy).GetField("_modalStack", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(application.NavigationProxy)).Value;

        public override void OnBackPressed()
        {
            if (!ConsoleScreen.SendBackButtonPressed())
                base.OnBackPressed();
        }
    }
}
