using System;

namespace TALDEVAN.Framework
{
    /// <summary>
    /// Holds the one shared instance of <typeparamref name="T"/>, created on first use.
    /// </summary>
    public abstract class SingletonBase<T> where T : new()
    {
        private static readonly Lazy<T> _instance = new Lazy<T>(() => new T());

        public static T Instance => _instance.Value;
    }
}
