/*
 * Shared base for the narrative fade arguments, holding the fade cover sprite.
 */
using System;
using Ixtarex.Engine.UI.Flash.Display;

namespace Game.Scripts.Events
{
    public abstract class NarrativeTransitionEventArgs : EventArgs
    {
        public Sprite fadeCover;
    }
}
