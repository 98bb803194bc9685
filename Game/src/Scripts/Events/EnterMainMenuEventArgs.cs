/*
 * Event data for entering the main menu, recording whether a scene change happened.
 */
using System;

namespace Game.Scripts.Events
{
    public class EnterMainMenuEventArgs : EventArgs
    {
        public bool SceneChanged { get; }
    
        public EnterMainMenuEventArgs(bool sceneChanged)
        {
            SceneChanged = sceneChanged;
        }
    }
}
