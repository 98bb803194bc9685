/*
 * Generic decorator that, on cluster activation, adds a TCommponent to the game object of each
 * qualifying cluster tile. A tile qualifies only if it is a ball that the level needs neither for
 * a goal nor for a board condition on the tile's tag.
 */
using Game.BoardEffects;
using Game.Scripts;
using Game.Scripts.Conditions;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Ixtarex.Util;

namespace Game.Characters.Animators.Decoration
{
	public class ComponentAdder<TCommponent> : Decorator where TCommponent : Component
	{
		/// <summary>
		/// The level is fetched from the world on every access, not cached.
		/// </summary>
		private Level Level => World.GetGlobalComponent<Level>();

		public override void OnSkillClusterActivated(Cluster cluster) =>
			cluster.TilesInCluster.ForEach(TryAddComponent);

		private bool IsValidTarget(Tile tile) =>
			tile != null
			&& tile.IsBall
			&& !Level.IsTileNeededForGoal(tile)
			&& !Level.IsTileNeededForBoardCondition(tile.Tag, out TileCollectionCondition[] _);

		private void TryAddComponent(Tile tile)
		{
			if (IsValidTarget(tile))
			{
				AddComponent(tile);
			}
		}

		protected virtual TCommponent AddComponent(Tile tile) =>
			tile.GameObject.AddComponent<TCommponent>();
	}
}
