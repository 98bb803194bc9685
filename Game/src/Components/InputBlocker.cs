/*
 * Tracks active input blocks as a list of scopes. It reports blocked when the list goes from empty
 * to one scope, and available when a disposal leaves it empty. Subclasses can hook the same two
 * transitions through the protected virtual methods, which run before the public events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Ixtarex.Engine;
using Math = System.Math;

namespace Game.Components
{
    public class InputBlocker
    {
        private List<InputBlockScope> inputBlocks = new List<InputBlockScope>();
        
        public bool IsInputBlocked => inputBlocks.Any();
        public IReadOnlyList<InputBlockScope> InputBlocks => inputBlocks;

        public event Action OnInputAvailable;
        
        public event Action OnInputBlocked;

        public void Stop()
        {
            ClearInputBlocks();
        }

        public void ClearInputBlocks()
        {
            // Clears the list without raising OnInputAvailable. A scope disposed afterwards finds
            // the list empty and raises the event at that point.
            inputBlocks.Clear();
        }

        /// <summary>
        /// blockerID defaults to the calling source file's path via CallerFilePath. With two live
        /// scopes, disposing one leaves input blocked; disposing the second raises availability.
        /// </summary>
        public InputBlockScope BlockInput(object userData = null, [CallerFilePath] string blockerID = null)
        {
            var inputBlock = new InputBlockScope(userData, blockerID ?? String.Empty);
            inputBlock.OnDisposed += () =>
            {
                inputBlocks.Remove(inputBlock);
                if (inputBlocks.None())
                {
                    InvokeInputAvailable();
                }
            };
            inputBlocks.Add(inputBlock);
            if (inputBlocks.Count == 1)
            {
                InvokeInputBlocked();
            }

            return inputBlock;
        }

        private void InvokeInputAvailable()
        {
            InputAvailable();
            OnInputAvailable?.Invoke();
        }

        private void InvokeInputBlocked()
        {
            InputBlocked();
            OnInputBlocked?.Invoke();
        }
        
        protected virtual void InputAvailable() { }
        
        protected virtual void InputBlocked() { }
    }
}
