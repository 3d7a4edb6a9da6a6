// Stand-in for AndHUD (AndroidHUD): the overlay is a line on the device's console; a timed one goes away
// by itself.
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Runtime;

namespace AndroidHUD
{
    public enum MaskType
    {
        None = 1,
        Clear = 2,
        Black = 3
    }

    public class AndHUD
    {
        public static AndHUD Shared { get; } = new AndHUD();

        public Dialog CurrentDialog { get; private set; }

        /// <summary>
        /// maskType, clickCallback, centered and cancelCallback are ignored, and progress changes
        /// only the printed text. In AndHUD these set the dimmed background, the tap and cancel
        /// handlers, the placement and the progress display.
        /// </summary>
        public void Show(Context context, string status = null, int progress = -1, MaskType maskType = MaskType.Black, TimeSpan? timeout = null, Action clickCallback = null, bool centered = true, Action cancelCallback = null)
            => Open(context, "[HUD] " + status + (progress >= 0 ? $" {progress}%" : " ..."), timeout);

        public void ShowSuccess(Context context, string status = null, MaskType maskType = MaskType.Black, TimeSpan? timeout = null, Action clickCallback = null, Action cancelCallback = null)
            => Open(context, "[HUD success] " + status, timeout);

        public void ShowError(Context context, string status = null, MaskType maskType = MaskType.Black, TimeSpan? timeout = null, Action clickCallback = null, Action cancelCallback = null)
            => Open(context, "[HUD error] " + status, timeout);

        public void Dismiss(Context context = null)
        {
            if (CurrentDialog?.IsShowing != true)
                return;
            CurrentDialog.Dismiss();
            DeviceHost.Print("[HUD closed]");
        }

        void Open(Context context, string line, TimeSpan? timeout)
        {
            var dialog = CurrentDialog = new Dialog(context);
            dialog.Show();
            DeviceHost.Print(line);
            if (timeout.HasValue)
                Task.Delay(timeout.Value).ContinueWith(_ => DeviceHost.Post(() =>
                {
                    if (CurrentDialog == dialog)
                        Dismiss(context);
                }));
        }
    }
}
