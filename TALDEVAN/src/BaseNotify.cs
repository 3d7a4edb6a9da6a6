/*
 * Tracks property-change notification and a dirty flag for bindable objects, with two counters
 * that suspend behaviour. Setters go through SetPropertyChanged, which passes the lock state on
 * and does nothing once every handler is gone. The constructor subscribes the object to its own
 * event so OnPropertyChanged can run per-property actions by name. DirtyLocker raises the
 * dirty-lock counter for the span of a using block, and Dispose strips all handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace TALDEVAN
{
    public class BaseNotify : INotifyPropertyChanged, IDisposable, IDirty
    {

        private bool _isDirty = false;
        /// <summary>
        /// Counters rather than flags so locks nest: two true sets need two false sets before the
        /// getter returns false again.
        /// </summary>
        private int _isDirtyLock = 0;
        private int _lockPropertyChanged = 0;


        public event PropertyChangedEventHandler PropertyChanged;

        public virtual bool IsDirty
        {
            get { return _isDirty; }
            set
            {
                _isDirty = value;
                SetPropertyChanged(nameof(IsDirty));
            }
        }

        public bool IsDirtyLock
        {
            get => _isDirtyLock > 0;
            set => _isDirtyLock += value ? 1 : -1;
        }

        public bool LockPropertyChanged
        {
            get => _lockPropertyChanged > 0;
            set => _lockPropertyChanged += value ? 1 : -1;
        }

        private readonly Dictionary<string, List<Action>> _actions = new Dictionary<string, List<Action>>();

        public BaseNotify()
        {
            PropertyChanged += OnPropertyChanged;
        }

        public virtual void Dispose()
        {
            ClearEvents();
        }

        internal bool SetPropertyChanged<T>(ref T currentValue, T newValue, bool notifyViewModel = false, [System.Runtime.CompilerServices.CallerMemberName]string propertyName = "")
        {
            // Once ClearEvents or Dispose has removed every handler, including the one added in
            // the constructor, this returns false without assigning currentValue.
            if (PropertyChanged == null) return false;
            return System.ComponentModel.BaseNotify.SetProperty(PropertyChanged, this, ref currentValue, newValue, notifyViewModel, LockPropertyChanged, propertyName);
        }

        internal void SetPropertyChanged(string propertyName)
        {
            if (LockPropertyChanged) return;

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (!_actions.TryGetValue(propertyChangedEventArgs.PropertyName, out List<Action> actions))
                return;

            foreach (var action in actions)
            {
                action.Invoke();
            }
        }

        public void ClearEvents()
        {
            _actions.Clear();

            if (PropertyChanged == null) return;

            // GetInvocationList returns a copy, so removing handlers while looping over it is
            // allowed.
            foreach (var handler in PropertyChanged.GetInvocationList())
                PropertyChanged -= (PropertyChangedEventHandler)handler;
        }

        public DirtyLocker GetDirtyLocker()
        {
            return new DirtyLocker(this);
        }

    }

    public class DirtyLocker : IDisposable
    {

        private IDirty _iDirty;

        /// <summary>
        /// Each DirtyLocker raises the count once here and lowers it once per Dispose call, so it
        /// should be disposed exactly once.
        /// </summary>
        public DirtyLocker(IDirty iDirty)
        {
            _iDirty = iDirty;
            iDirty.IsDirtyLock = true;
        }

        public void Dispose()
        {
            _iDirty.IsDirtyLock = false;
        }
    }
}
