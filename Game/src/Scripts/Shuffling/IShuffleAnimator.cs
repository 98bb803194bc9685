/*
 * Animates a map of tiles to shuffle changes, reports whether running, and optionally calls back
 * on completion.
 */
using System;
using System.Collections.Generic;

namespace Game.Scripts.Shuffling
{
    public interface IShuffleAnimator
    {
        bool IsRunning { get; }
        void Shuffle(IDictionary<Tile, ShuffleChange> changes, Action onShuffleComplete = null);
    }
}
