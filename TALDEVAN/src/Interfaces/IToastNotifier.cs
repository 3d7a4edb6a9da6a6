/*
 * Contract to show a toast of one of four types with title, description, duration and optional
 * context, returning a bool; HideAll removes them.
 */
using System;
using System.Threading.Tasks;

namespace TALDEVAN.Interfaces
{
    public interface IToastNotifier
    {
        Task<bool> Notify(ToastNotificationType type,
            string title, string description, TimeSpan duration, object context = null);
        void HideAll();
    }

    public enum ToastNotificationType
    {
        Info,
        Success,
        Error,
        Warning
    }
}
