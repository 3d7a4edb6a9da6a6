namespace TALDEVAN.Interfaces
{
    /// <summary>
    /// The platform's progress overlay (HUD).
    /// </summary>
    public interface IHUDProvider
    {
        void DisplayProgress(string message);
        void DisplaySuccess(string message);
        void DisplayError(string message);
        void Dismiss();
    }
}
