/*
 * Wraps an Action<T> so that its target object is held only through a weak reference, which lets
 * the target be collected while this handler still exists; Handler rebuilds and calls the delegate
 * only while the target is alive.
 */
using System;
using System.Reflection;

namespace Game
{
    public sealed class WeakActionHandler<T>
    {
        private readonly WeakReference _targetReference;
        private readonly MethodInfo _method;

        public WeakActionHandler(Action<T> callback)
        {
            _method = callback.Method;
            _targetReference = new WeakReference(callback.Target, true);
        }

        public void Handler(T e)
        {
            var target = _targetReference.Target;
            if (target != null)
            {
                var action = (Action<T>)Delegate.CreateDelegate(typeof(Action<T>), target, _method, true);
                action?.Invoke(e);
            }
        }
    }
}
