/*
 * Customer activity flag, where NotActive is zero and therefore the default value.
 */
namespace TALDEVAN.Logic.Enums
{
    public enum CustomerStatus
    {
        NotActive = 0,
        Active = 1
    }
}
