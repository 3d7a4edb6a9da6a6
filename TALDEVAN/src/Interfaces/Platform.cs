/*
 * Enumerates four target platforms: Android, iOS, WindowsPhone and Windows.
 */
namespace TALDEVAN.Interfaces
{
    public enum Platform
    {
        Android,
        iOS,
        WindowsPhone,
        Windows
    }
}
