/*
 * Begins a narrative fade; Alpha is a function, so each call reads the current alpha.
 */
using System;
using Game.Scripts.Events;

namespace Game.Scripts.Events
{
    public class NarrativeFadeBeginEventArgs : NarrativeTransitionEventArgs
    {
        public Func<float> Alpha { get; set; }
    }
}
