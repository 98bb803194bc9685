/*
 * A disposable token for one input block that holds an ID and caller data. Dispose raises
 * OnDisposed so the owner can drop the block.
 */
using System;
using Ixtarex.Engine;

namespace Game.Components
{
    public class InputBlockScope : IDisposable
    {
        private readonly object userData;
        
        public string ID { get; }
        
        public event Action OnDisposed;
        
        private bool disposed = false;

        public InputBlockScope(object userData, string id)
        {
            ID = id;
            this.userData = userData;
        }

        ~InputBlockScope()
        {
            
        }
        
        public void Dispose()
        {
            disposed = true;
            OnDisposed?.Invoke();
        }
    }
}
