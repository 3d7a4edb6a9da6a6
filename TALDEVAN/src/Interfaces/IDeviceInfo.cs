namespace TALDEVAN.Interfaces
{
    /// <summary>
    /// What the platform tells about the device and the installed app.
    /// </summary>
    public interface IDeviceInfo
    {
        string Id { get; }
        bool OldDeviceIdFormat { get; set; }
        string Model { get; }
        Platform Platform { get; }
        string PhoneNumber { get; }
        string AppRelease { get; }
    }
}
