/*
 * Adds ScoreForTile to the score each time a tile collection animation completes, listening
 * between OnStart and OnStop. Each addition calls OnScoreAdded with the amount added, not with the
 * new total. AddScore is public, so other code can add arbitrary amounts.
 */
using System;
using Game.Scripts.Events;
using Ixtarex.Engine;
using Game.Utils;

namespace Game.Components
{
    [ComponentAttribute("Scoring")]
    public class Scoring : Component
    {
        public override void OnStart()
        {
            var eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnTileCollectionAnimationComplete += OnTileCollectionAnimationComplete;
        }

        public override void OnStop()
        {
            var eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnTileCollectionAnimationComplete -= OnTileCollectionAnimationComplete;
        }

        void OnTileCollectionAnimationComplete(string tileTag)
        {
            AddScore(ScoreForTile);
        }

        public void AddScore(int amount)
        {
            Score += amount;
            // Skipped when there are no listeners.
            OnScoreAdded?.Invoke(amount);
        }

        public int Score { get; private set; } = 0;
        public int TargetScore { get; set; } = 10000;
        public int ScoreForTile { get; set; } = 20;
        
        float[] scoreMilestones = new float[] { 0.3f, .55f, 1.0f };
        public Action<int> OnScoreAdded = null;
    }
}
