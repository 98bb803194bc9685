/*
 * Turns engine events for one spawning point into plain callbacks: a change of the point's
 * direction, the level finishing loading, and the tile spawner spawning from this point. Each
 * source is hooked only when its callback is first assigned. The spawner hook is added inside the
 * level-load handler, so TileSpawning only fires once LevelLoaded is assigned and a load has
 * happened.
 */
using Ixtarex.Engine;
using System;

namespace Game.Scripts.Spawning.SpecialSpawnerSubComponents
{
    public class Observer
    {
        private Action directionChanged;
        private Action levelLoaded;
        public SpawningPoint SpawningPoint { get; set; }
        public Action DirectionChanged
        {
            get
            {
                return directionChanged;
            }
            set
            {
                // Subscribes only on the first non-null assignment and unsubscribes when the
                // callback is cleared, so swapping one handler for another never adds a second
                // subscription; SpawningPoint must be set beforehand.
                if (directionChanged == null && value != null)
                {
                    this.SpawningPoint.PropertyChanged += OnSpawnPointPropertyChanged;
                }
                else if (directionChanged != null && value == null)
                {
                    this.SpawningPoint.PropertyChanged -= OnSpawnPointPropertyChanged;
                }
                directionChanged = value;
            }
        }
        public Action LevelLoaded
        {
            get
            {
                return levelLoaded;
            }
            set
            {
                // Same pattern as DirectionChanged, but on the level's load event.
                if (levelLoaded == null && value != null)
                {
                    this.Level.OnLevelLoaded += OnLevelLoaded;
                }
                else if (levelLoaded != null && value == null)
                {
                    this.Level.OnLevelLoaded -= OnLevelLoaded;
                }
                levelLoaded = value;
            }
        }
        public Action TileSpawning { get; set; }
        private TileSpawner TileSpawner => this.World.GetGlobalComponent<TileSpawner>();
        private Level Level => this.World.GetGlobalComponent<Level>();
        private World World => GameApplication.Instance.World;

        private void OnSpawnPointPropertyChanged(Component sender, string propertyName)
        {
            if (propertyName == nameof(SpawningPoint.Direction))
            {
                DirectionChanged?.Invoke();
            }
        }

        private void OnLevelLoaded()
        {
            this.LevelLoaded?.Invoke();
            // Removing before adding keeps exactly one OnSpawning subscription even when the level
            // loads several times.
            this.TileSpawner.OnSpawning -= OnSpawning;
            this.TileSpawner.OnSpawning += OnSpawning;
        }

        private void OnSpawning(SpawningPoint spawningPoint)
        {
            if (spawningPoint == this.SpawningPoint)
            {                
                this.TileSpawning?.Invoke();
            }
        }
    }
}
