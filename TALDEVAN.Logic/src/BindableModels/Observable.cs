/*
 * Base class for bindable models that raises PropertyChanged for the calling member's name,
 * dispatched to the main thread.
 */
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Xamarin.Forms;

namespace TALDEVAN.Logic.BindableModels
{
    public class Observable : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The handler is copied once, so the null check and the dispatched call use the same
            // subscribers.
            var changed = PropertyChanged;

            if(!Equals(changed, null))
            {
                var e = new PropertyChangedEventArgs(propertyName);
                Device.BeginInvokeOnMainThread(() => changed(this, e));
            }
        }
    }
}
