/*
 * Contract to set landscape or portrait orientation; it is also an ISingletonManageable.
 */
using TALDEVAN.Framework;

namespace TALDEVAN.Interfaces
{
    public interface IOrientationService : ISingletonManageable
    {
        void SetLandscape();
        void SetPortrait();
    }
}
