/*
 * Shows a progress HUD only if the object lives longer than 100 ms: the constructor starts a
 * delayed display that an earlier Dispose cancels, and Dispose always dismisses.
 */
using System;
using System.Threading.Tasks;

namespace TALDEVAN.Interfaces
{
    public class HUD : IDisposable
    {
        private bool _cancel;

        public HUD(string message)
        {
            StartHUD(message);
        }

        private async void StartHUD(string message)
        {
            await Task.Delay(100);
            if (_cancel)
            {
                _cancel = false;
                return;
            }

            _cancel = false;
            App.Current.Hud.DisplayProgress(message);
        }

        public void Dispose()
        {
            _cancel = true;
            App.Current.Hud.Dismiss();
        }
    }
}
