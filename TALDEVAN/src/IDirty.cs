/*
 * Declares two settable boolean flags, IsDirty and IsDirtyLock, for implementers.
 */
namespace TALDEVAN
{
    public interface IDirty
    {
        bool IsDirty { get; set; }
        bool IsDirtyLock { get; set; }
    }
}
