/*
 * Three reference kinds, Original, Primary and Secondary, valued zero to two.
 */
namespace TALDEVAN.Models
{
    public enum ReferenceKind
    {
        Original,
        Primary,
        Secondary
    }
}
