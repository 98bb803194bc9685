/*
 * Tracks whether a player move is in progress. IsPlayerMoving is set on EventManager.OnMoved and
 * cleared on GameLogic.OnMoveEnded, and each change is passed on to an optional callback. Start
 * subscribes and Stop unsubscribes. Both look up the global components through the application
 * world at the time they are called.
 */
using System;
using Game.Scripts.Events;
using Ixtarex.Engine;

namespace Game.Scripts
{
    public class PlayerMoveObserver
    {
        public Action OnPlayerMoveStarted { get; set; }
        public Action OnPlayerMoveEnded { get; set; }
        public bool IsPlayerMoving { get; private set; }

        private GameLogic GameLogic => World.GetGlobalComponent<GameLogic>();
        private EventManager EventManager => World.GetGlobalComponent<EventManager>();
        private World World => GameApplication.Instance.World;

        public void Start()
        {
            EventManager.OnMoved += OnMoveStarted;
            GameLogic.OnMoveEnded += OnMoveEnded;
        }

        public void Stop()
        {
            EventManager.OnMoved -= OnMoveStarted;
            GameLogic.OnMoveEnded -= OnMoveEnded;
        }

        /// <summary>
        /// The moved tile is not used; only the start of the move matters.
        /// </summary>
        private void OnMoveStarted(Tile tile)
        {
            IsPlayerMoving = true;
            OnPlayerMoveStarted?.Invoke();
        }

        private void OnMoveEnded()
        {
            IsPlayerMoving = false;
            OnPlayerMoveEnded?.Invoke();
        }
    }
}
