/*
 * Lazy singleton base: Instance creates T with new T() on first access and returns that same
 * object afterwards. T must derive from Singleton<T> and have a public parameterless constructor.
 * Subclasses may replace or clear the protected static field.
 */
namespace Game.Utils
{
    public abstract class Singleton<T> where T : Singleton<T>, new()
    {
        protected static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new T();
                }
                return instance;
            }
        }

        protected Singleton()
        {

        }
    }
}
