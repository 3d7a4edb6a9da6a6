namespace TALDEVAN.Framework
{
    /// <summary>
    /// Marks a class that is used through <see cref="SingletonBase{T}"/>.
    /// </summary>
    public interface ISingletonManageable
    {
    }
}
