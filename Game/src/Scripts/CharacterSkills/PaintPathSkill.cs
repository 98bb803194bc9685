/*
 * Paints the tiles near a path loaded from a template, timing each tile by how far along the path
 * it is reached. OnSkillStart creates the path object, builds a PathMover from its edge collider
 * points and subscribes to stage transitions, which move the path to the top of the safe area.
 * PreparePaintSkill walks the path, maps each touched tile to a delay and calls Prepared.
 * GetAffectedTiles and CalcDelay then read that map.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Game.Utils;
using Game.Scripts.TapLogic;
using Game.Scripts.Events;

namespace Game.Scripts.CharacterSkills
{
    [Component("Scripts/Character Skills/Paint Path")]
    public class PaintPathSkill : PaintSkill
    {
        const string kPaintPathCategory = "PaintPath";
        GameObject path;
        EdgeCollider2D colliderPath;

        private Dictionary<Tile, Time> affectedTiles = new Dictionary<Tile, Time>();
        float stepDistance = 1f;
        PathMover pathMover = null;

        [ComponentData, Category(kPaintPathCategory)]
        public string PathTemplateName { get; set; } = null;

        [ComponentData, Category(kPaintPathCategory)]
        public float PathRadius { get; set; } = 3.75f;

        public Vector3 PathPosition => path.WorldPosition;

        protected override void OnSkillStart()
        {
            path = GameObject.AddGameObjectFromFile(PathTemplateName);
            colliderPath = path.AllComponents.OfType<EdgeCollider2D>().FirstOrDefault();
            // The collider's 2D points are lifted to Vector3 with z set to 0 for the mover.
            var points = colliderPath.Points.Select(p => new Vector3(p, 0f)).ToList();
            pathMover = new PathMover(points);

            var eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnStageTransitionFinished += OnStageTransitionFinished;
        }

        protected override void OnSkillStop()
        {
            var eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnStageTransitionFinished -= OnStageTransitionFinished;
        }

        protected void OnStageTransitionFinished(Stages.Stage stage)
        {
            path.WorldPosition = Level.SafeArea.Top();
        }

        protected override void PreparePaintSkill()
        {
            var tilesToAffect = new Dictionary<Tile, Time>();
            var availableTiles = Level.AvailableBalls.Where(tile => !tile.IsScarce).ToList();

            // Samples the path every stepDistance units from its start, so a path of length 2.5 is
            // sampled at 0, 1 and 2.
            for (float distance = 0f; distance < pathMover.Length; distance += stepDistance)
            {
                // Mover positions are relative to the path, so the path's world position is added
                // to them.
                var position = (pathMover.GetPositionByDistance(distance) + path.WorldPosition);
                // A tile is touched when its centre lies closer than its own radius plus
                // PathRadius to the sample point.
                var tiles = availableTiles.Where(tile => Vector3.Distance(tile.GameObject.WorldPosition, position) < tile.Radius + PathRadius).ToArray();
                // The delay grows linearly with distance: a tile first reached halfway along waits
                // TileActionOffset plus half of TileActionDuration.
                var timeOffset = TileActionOffset + Time.FromSeconds(distance / pathMover.Length * TileActionDuration.Seconds * 1f);

                foreach (var tile in tiles)
                {
                    tilesToAffect[tile] = timeOffset;
                    // Removing the tile from the pool keeps the delay of the first sample that
                    // reached it, so later samples cannot change it.
                    availableTiles.Remove(tile);
                }
            }

            affectedTiles = tilesToAffect;
            Prepared();
        }

        public override IEnumerable<Tile> GetAffectedTiles()
        {
            return affectedTiles.Keys;
        }

        public override Time CalcDelay(Tile tile, int affectedTilesCount)
        {
            // Tiles that are not on the path start with no delay.
            if (affectedTiles.TryGetValue(tile, out Time time))
                return time;
            else
                return Time.Zero;
        }

        protected override IEnumerable<Tile> CollectAvailableTiles()
        {
            return Level.AvailableTiles.Where(tile => !tile.ExcludedInCharacterSkill);
        }
    }
}
