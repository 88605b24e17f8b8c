using System;

namespace TelvoZo
{
    /// <summary>
    /// One shared instance of T, created on first use.
    /// </summary>
    public static class Singleton<T> where T : new()
    {
        private static readonly Lazy<T> instance = new Lazy<T>(() => new T());

        public static T Instance => instance.Value;
    }
}
