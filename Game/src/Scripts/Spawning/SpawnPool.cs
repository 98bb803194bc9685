/*
 * Prebuilds a fixed number of objects for every item template whose ID matches a tile type that
 * active spawning points can spawn, and hands them out one at a time through the static
 * GetBallFromPool. OnStart reads the count from GamePerformanceOptionApplier, collects the tile
 * types, maps them to item templates, then creates the objects. OnStop empties the collections and
 * then sets them to null.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Game.Components;
using Game.DataTables;

namespace Game.Scripts.Spawning
{
    [Component("Scripts/Spawning/Spawn Pool")]
    [FastAccess]
    public class SpawnPool : Component
    {
        [FastAccess] private List<string> ballsTemplateName;
        [FastAccess] private List<string> ballsColor;
        /// <summary>
        /// Number of objects created per template. For example, 3 with two matching templates gives
        /// 6 objects.
        /// </summary>
        [FastAccess] private int maxBall = 0;

        /// <summary>
        /// Static, so GetBallFromPool can be called without an instance. It is keyed by template
        /// file name.
        /// </summary>
        public static Dictionary<string, List<GameObject>> ballPool;

        public override void OnStart()
        {
            var gamePerformanceOptionApplier = World.GetGlobalComponent<GamePerformanceOptionApplier>();
            maxBall = gamePerformanceOptionApplier.PrepoolTileRound;

            // The collections are created before the zero check, so with a count of 0 the pool
            // exists but is empty and GetBallFromPool returns null.
            ballPool = new Dictionary<string, List<GameObject>>();
            ballsTemplateName = new List<string>();
            ballsColor = new List<string>();

            if (maxBall == 0) return;
            PopulateBallsColor();

            var itemDataTable = World.GetGlobalComponent<ItemDataTable>();
            foreach (var itemData in itemDataTable.Items.Values)
            {
                // Keeps an item only if its Id equals one of the collected tile types.
                if (ballsColor.Any(itemData.Id.Equals))
                {
                    ballsTemplateName.Add(itemData.TemplateFilename);
                }
            }

            CreateBallPool();
        }

        private void PopulateBallsColor()
        {
            var allSpawningPoint = World.EnumerateActiveComponents<SpawningPoint>();
            foreach (var spawningPoint in allSpawningPoint)
            {
                var tileTypeSpawnable = spawningPoint.TileTypesToSpawn;
                foreach (var tileType in tileTypeSpawnable)
                {
                    // Skips tile types that are already listed, so each type is collected once
                    // even when several spawning points list it.
                    if (!ballsColor.Any(tileType.TileType.Equals)) ballsColor.Add(tileType.TileType);
                }
            }
        }

        private void CreateBallPool()
        {
            foreach (var template in ballsTemplateName)
            {
                CreateBall(template);
            }
        }

        private void CreateBall(string templateName)
        {
            List<GameObject> balls = new List<GameObject>();

            for (int i = 0; i < maxBall; i++)
            {
                var ball = World.CreateObjectFromFile(templateName);
                balls.Add(ball);
            }

            // Dictionary.Add requires each template name to be unique in ballsTemplateName.
            ballPool.Add(templateName,balls);
        }

        public static GameObject GetBallFromPool(string templateName)
        {
            ballPool.TryGetValue(templateName, out var balls);
            if (balls == null) return null;

            var ball = balls.RandomElement();
            // Removing the picked object means it cannot be handed out again. The list shrinks by
            // one per call.
            balls?.Remove(ball);
            
            return ball;
        }

        private void ClearData()
        {
            ballPool.Clear();
            ballsTemplateName.Clear();
            ballsColor.Clear();
        }

        public override void OnStop()
        {
            ClearData();

            ballPool = null;
            ballsTemplateName = null;
            ballsColor = null;
        }
    }
}
