/*
 * Five photo quality levels: Low, Medium, High and Max, plus Miniature.
 */
namespace TALDEVAN.Interfaces
{
    public enum PhotoQualityEnum
    {
        Low,
        Medium,
        High,
        Max,
        Miniature
    }
}
