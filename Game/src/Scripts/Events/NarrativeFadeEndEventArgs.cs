/*
 * Ends a narrative fade; DontDestroySprite defaults to false.
 */
using Game.Scripts.Events;

namespace Game.Scripts.Events
{
    public class NarrativeFadeEndEventArgs : NarrativeTransitionEventArgs
    {
        public bool DontDestroySprite { get; set; } = false;
    }
}
