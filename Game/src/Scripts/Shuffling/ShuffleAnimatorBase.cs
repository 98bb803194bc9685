/*
 * Runs one shuffle at a time. Shuffle stores the changes and completion callback, blocks input and
 * starts a coroutine that freezes the board, places tiles at their starts, steps the subclass's
 * Animate to its end, then snaps tiles to their end positions, unfreezes the board and invokes the
 * callback. The changes field doubles as the busy flag, and tiles whose game objects are gone are
 * filtered out each time ValidChanges is read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Components;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Scripts.Shuffling
{
    public abstract class ShuffleAnimatorBase : Component, IShuffleAnimator
    {
        private IDictionary<Tile, ShuffleChange> changes = null;
        private Action onShuffleComplete = null;

        private BoardFreezer boardFreezer = new BoardFreezer();

        private Level level;
        private InputHandler inputHandler;

        private Time startTime;

        /// <summary>
        /// ValidChanges is null only when changes is null, so this is true from Shuffle until
        /// AfterShuffle clears it.
        /// </summary>
        public bool IsRunning => ValidChanges != null;
        /// <summary>
        /// Rebuilt on every read, so a tile destroyed mid-shuffle drops out of later steps, while
        /// Animate keeps the snapshot taken when it began.
        /// </summary>
        private IDictionary<Tile, ShuffleChange> ValidChanges => changes?.Where(IsValidChange).ToDictionary(x => x.Key, x => x.Value);
        
        public sealed override void OnStart()
        {
            
            level = World.GetGlobalComponent<Level>();
            inputHandler = World.GetGlobalComponent<InputHandler>();
        }

        public sealed override void OnStop()
        {
            level = null;
            inputHandler = null;
        }
        
        public void Shuffle(IDictionary<Tile, ShuffleChange> changes, Action onShuffleComplete = null)
        {
            // A call made while a shuffle is running is ignored, its callback included;
            // inputHandler is set only between OnStart and OnStop.
            if (this.changes == null)
            {
                this.onShuffleComplete = onShuffleComplete;
                this.changes = changes;
            
                InputBlockScope blockScope = inputHandler.BlockInput("ShuffleAnimatorBase");
                Coroutine c = GameObject.AddComponent<Coroutine>(ShuffleLoop());
                // Input stays blocked until the coroutine component is destroyed.
                c.Destroying += obj => { blockScope.Dispose(); };
            }
        }

        private IEnumerator ShuffleLoop()
        {
            BeforeShuffle();
            var animate = Animate(ValidChanges);
            // Advances the animation one step per frame and discards whatever it yields.
            while (animate.MoveNext()) { yield return null; }
            AfterShuffle();
        }
        
        private void BeforeShuffle()
        {
            boardFreezer.FreezeBoard();
            
            foreach (KeyValuePair<Tile, ShuffleChange> kv in ValidChanges.ToArray())
            {
                Tile tile = kv.Key;
                ShuffleChange change = kv.Value;
                
                tile.InvokeBeingShuffled(change.endTile);

                tile.GameObject.LocalPosition = new Vector3(change.StartPosition, 0.0f);
            }

            startTime = World.TotalTime;
        }

        private void AfterShuffle()
        {
            foreach (KeyValuePair<Tile, ShuffleChange> kv in ValidChanges)
            {
                Tile tile = kv.Key;
                ShuffleChange change = kv.Value;
                tile.InvokeAfterShuffled();

                tile.SetVisualLocalPosition(Vector3.Zero);
                tile.GetComponent<RigidBody2D>().SetPosition(change.EndPosition);
            }
            
            boardFreezer.UnfreezeBoard();

            // Cleared before the callback so that the callback can start another shuffle.
            changes = null;
            
            onShuffleComplete?.Invoke();
        }
        
        private bool IsValidChange(KeyValuePair<Tile, ShuffleChange> change)
        {
            GameObject gameObject = change.Key.GameObject;
            bool valid = !gameObject.IsNullOrDisposed();
            return valid;
        }

        protected abstract IEnumerator Animate(IDictionary<Tile, ShuffleChange> changes);
    }
}
