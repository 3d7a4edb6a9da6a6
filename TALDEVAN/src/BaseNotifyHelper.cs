using System.Collections.Generic;

namespace System.ComponentModel
{
    /// <summary>
    /// The property setter behind TALDEVAN.BaseNotify.
    /// </summary>
    public static class BaseNotify
    {
        /// <summary>
        /// Stores the value if it differs; then marks the sender dirty when asked (unless its dirty
        /// flag is locked) and raises PropertyChanged unless notifications are locked.
        /// </summary>
        public static bool SetProperty<T>(PropertyChangedEventHandler handler, object sender, ref T currentValue, T newValue,
            bool updateIsDirty, bool lockPropertyChanged, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(currentValue, newValue))
                return false;

            currentValue = newValue;
            if (updateIsDirty && sender is TALDEVAN.IDirty dirty && !dirty.IsDirtyLock)
                dirty.IsDirty = true;
            if (!lockPropertyChanged)
                handler?.Invoke(sender, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}
