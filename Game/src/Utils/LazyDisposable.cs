using System;

namespace Game.Utils
{

    /// <summary>
    /// Lazy for IDisposable classes which also runs dispose when is disposed.
    /// </summary>
    public class LazyDisposable<T> : IDisposable where T : IDisposable, new()
    {
        Lazy<T> lazy;
        /// <summary>
        /// content is set only when the factory runs, so it stays null until Value is first read.
        /// </summary>
        IDisposable content;

        public bool IsValueCreated => lazy.IsValueCreated;
        public T Value => lazy.Value;

        public LazyDisposable()
        {
            // Without a factory, the value is built with new T().
            lazy = new Lazy<T>(() => Initialize());
        }
        
        public LazyDisposable(Func<T> valueFactory)
        {
            lazy = new Lazy<T>(() => Initialize(valueFactory));
        }

        public void Dispose()
        {
            // Disposing before Value was ever read does nothing, and no value is created.
            content?.Dispose();
        }

        T Initialize() => Initialize(() => new T());

        T Initialize(Func<T> valueFactory)
        {
            var value = valueFactory();
            content = value;
            return value;
        }
    }
}
