using System.Linq;
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using Game.Characters.Animators.Decoration;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Scripts.TapLogic;

namespace Game.Characters.Animators
{
    /// <summary>
    /// Character animator controller for Hiro. On skill, this character will build a robot on the target ball closest to the skill area,
    /// and add a hit vfx to every target ball.
    /// </summary>
    [Component("Animations/CharacterAnimationController/HiroHamada")]
	public class HiroHamadaAnimationController : DecorableCharacterAnimationController
	{
		public string RobotTemplateName { get; set; }
		public string TileHitVfxTemplateName { get; set; }
		public Time PopRobotTileDelay { get; set; }

		/// <summary>
		/// Build robot and add hit vfx on each target ball.
		/// </summary>
		/// <param name="cluster">All balls that will explode as a consequence of the skill.</param>
		protected override void OnSkillClusterActivated_Base(Scripts.TapLogic.Cluster cluster)
        {
			base.OnSkillClusterActivated_Base(cluster);

			IEnumerable<Tile> tilesInCluster = cluster.TilesInCluster;
			// Every tile in the cluster gets the hit effect hooked to its pop, including tiles
			// that are not balls.
			tilesInCluster.ForEach(AddHitVfxToTile);

			if (!tilesInCluster.Any((tile) => tile.IsBall))
			{
				return;
			}
			// Only reached when the cluster has at least one ball tile.
			Tile ballToBuildRobotOn = GetClosestBallToSkillArea(tilesInCluster);
			BuildRobot(ballToBuildRobotOn);
			// Delays popping the robot's ball so the robot can play before that tile is collected.
			SetRobotBallCollectionDelay(cluster, ballToBuildRobotOn, PopRobotTileDelay);
		}

		private void SetRobotBallCollectionDelay(Scripts.TapLogic.Cluster cluster, Tile robotBall, Time collectionDelay)
		{
			// First throws if the robot ball is not in the cluster; only ClusterElement instances
			// can take the new delay.
			IClusterElement clusterElement = cluster.First(element => element.Tile == robotBall);
			if (clusterElement is ClusterElement asUser)
            {
				asUser.CollectionDelay = collectionDelay;
			}
		}

		private Tile GetClosestBallToSkillArea(IEnumerable<Tile> tiles)
		{
			Vector3 skillAreaWorldPosition = GetSkillAreaWorldPosition();

			IEnumerable<Tile> ballTiles = tiles.Where((tile) => tile.IsBall);
			Tile closestBall = ballTiles.MinBy((tile) => Vector3.Distance(tile.GameObject.WorldPosition, skillAreaWorldPosition));
			return closestBall;
		}

		private void BuildRobot(Tile ball)
        {
			HiroHamadaRobot robot = CreateRobot();
			// Parented to the character, so the robot follows it and is owned by its hierarchy.
			robot.GameObject.Parent = GameObject;
			robot.GameObject.WorldPosition = ball.GameObject.WorldPosition;
			// The robot faces toward the skill area.
			robot.FlipToWorldPosition = GetSkillAreaWorldPosition();

			robot.SetBallColorByTileTag(ball.Tag);
			robot.StartAnimationSkillUse();
		}

		private HiroHamadaRobot CreateRobot()
        {
			GameObject robotObject = World.CreateObjectFromFile(RobotTemplateName);
			HiroHamadaRobot robot = robotObject.GetComponent<HiroHamadaRobot>();
			return robot;
        }

		private void AddHitVfxToTile(Tile tile)
        {
			tile.PopVfxModifier += CreateTileHitVfx;
        }

		private void CreateTileHitVfx(GameObject vfxGameObject)
        {
			EventManager _eventManager = World.GetGlobalComponent<EventManager>();

			// Nudged along Vector3.Back so the hit effect draws in front of the pop effect.
			Vector3 localVfxPosition = vfxGameObject.WorldPosition + Vector3.Back;

			_eventManager.CreateVFX?.Invoke(
			    TileHitVfxTemplateName,
			    localVfxPosition,
			    null
				);
		}
	}
}
