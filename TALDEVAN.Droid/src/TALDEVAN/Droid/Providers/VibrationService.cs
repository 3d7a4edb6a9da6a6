/*
 * Plays a two-pulse alert: a 300 ms vibration, then a 750 ms one half a second later. When
 * enableBeep is set, each pulse also plays a tone of the same length on the music stream at volume
 * 100.
 */
using TALDEVAN.Services;
using Android.OS;
using Android.Media;
using System.Threading.Tasks;
using Android.Content;

[assembly: Xamarin.Forms.Dependency(typeof(TALDEVAN.Droid.Providers.VibrationService))]

namespace TALDEVAN.Droid.Providers
{
    public class VibrationService : IVibrationService
    {
        /// <summary>
        /// Being async void, this returns to the caller at the first delay, and callers cannot
        /// await it or observe its exceptions.
        /// </summary>
        public async void BeepOrVibrate(bool enableBeep)
        {
            Vibrator vib = Vibrator.FromContext(MainActivity.Instance);

            bool hasVibration = vib.HasVibrator;

            if (!enableBeep && !hasVibration)
                return;

            ToneGenerator toneGenerator = new Android.Media.ToneGenerator(Android.Media.Stream.Music, 100);

            //Turn on beep if enabled in settings
            if (enableBeep)
                toneGenerator.StartTone(Tone.SupError, 300);
                
            //Turn on vibration if enabled on device
            vib.Vibrate(VibrationEffect.CreateOneShot(300, 10));
            await Task.Delay(500);

            if (enableBeep)
                toneGenerator.StartTone(Tone.SupError, 750);

            vib.Vibrate(VibrationEffect.CreateOneShot(750, 10));

            // Waits out the 750 ms tone before releasing the generator's native resources.
            await Task.Delay(750);
            toneGenerator.Release();
        }
    }
}
