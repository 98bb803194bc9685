/*
 * Carries why the game is restarting and whether it is a normal level, which defaults to true.
 */
using System;
using Game.Scripts.Events;

namespace Game.Scripts.Events
{
    public class GameRestartEventArgs : EventArgs
    {
        public EventManager.GameRestartCause RestartCause { get; set; }

        public bool IsNormalLevel { get; set; } = true;
    }
}
