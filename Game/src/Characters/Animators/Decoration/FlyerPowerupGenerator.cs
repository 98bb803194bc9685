/*
 * When a skill activates on a cluster, schedules one flyer per cluster element, staggered by the
 * skill's tile timing. A FlyerGameObjectsManager records each tile to replace and generates a tile
 * to place for it. Each scheduled action starts the flyer, disables the placed tile's rigidbody
 * and attaches that tile to the flyer. When the flyer finishes, the impact effect plays and the
 * element's collection delay is cleared. While active, the generator highlights replacing tiles
 * through the global EventManager. It unsubscribes and disposes the manager when the skill is
 * totally over or the component stops.
 */
using System.Linq;
using Game.Characters.Animators.Decoration.FlyerPowerupGeneration;
using Game.Scripts;
using Game.Scripts.CharacterSkills;
using Game.Scripts.Events;
using Game.Scripts.TapLogic;
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Characters.Animators.Decoration
{
	[Component("Animations/CharacterAnimationControllerDecorators/FlyerPowerupGenerator")]
	public class FlyerPowerupGenerator : Decorator
	{
		public string TileToPlaceParentName { get; set; } = "Mover";

		public Vector3 TileToPlaceParentScale { get; set; } = Vector3.One;

		public Time FlyerAdditionalDelay { get; set; } = Time.Zero;

		private CharacterSkill CharacterSkill => CharacterAnimationController.CharacterSkill;

		private int FlyerCount
		{
			get => CharacterAnimationController.FlyerCount;
			set => CharacterAnimationController.FlyerCount = value;
		}

		private FlyerGameObjectsManager flyerGameObjectsManager;

		public override void OnSkillClusterActivated(Cluster cluster)
		{
			StartListenEventManager();
			// The count lives on the shared controller, so the loop below and the controller see
			// the same value.
			FlyerCount = cluster.Count();
			CreateFlyersForCluster(cluster);
		}

		public override void OnStop()
		{
			base.OnStop();
			OnSkillOverTotally();
		}

		private void CreateFlyersForCluster(Cluster cluster)
		{

			// The skill is cast with "as", so a skill that is not a GenerateTileSkill reaches the
			// manager as null.
			flyerGameObjectsManager =
				new FlyerGameObjectsManager(CharacterSkill as GenerateTileSkill, FlyerCount);
			for (var i = 0; i < FlyerCount; i++)
			{
				var clusterElement = cluster.ElementAt(i) as ClusterElement;
				var flyerActionDelay = CalculateFlyerDelay(i);
				var flyerAction = GetFlyerAction(clusterElement, i);
				GameObject.AddComponent<DelayedAction>().Init(flyerActionDelay, flyerAction, false);
				flyerGameObjectsManager.AddTileToReplace(clusterElement.Tile.GameObject, i);
				flyerGameObjectsManager.GenerateTileToPlace(i);
			}
		}

		/// <summary>
		/// With offset 0.5, action duration 0.2, fly duration 0.3 and no extra delay, tile 2 starts
		/// at 0.5 + 0.4 - 0.3 = 0.6. Its 0.3 flight therefore ends at 0.9, which is that tile's
		/// action time.
		/// </summary>
		private Time CalculateFlyerDelay(int tileIndex) =>
			CharacterSkill.TileActionOffset + (CharacterSkill.TileActionDuration * tileIndex)
				- CharacterSkill.FlyDuration + FlyerAdditionalDelay;

		private System.Action GetFlyerAction(ClusterElement clusterElement, int tileIndex) => () =>
			{
				StartFlyerFx(clusterElement);
				flyerGameObjectsManager.SetTileToPlaceRigidbodyEnabled(tileIndex, false);
				flyerGameObjectsManager.ChildTileToPlaceToFlyer(tileIndex, TileToPlaceParentName, TileToPlaceParentScale);
			};

		private void StartFlyerFx(ClusterElement clusterElement) =>
			CharacterAnimationController.StartFlyerFX(clusterElement.Tile,
				() => FlyerFXClipEnd(clusterElement), (flyerObj) =>
					{
						flyerGameObjectsManager?.AddFlyer(flyerObj);
					});

		private void FlyerFXClipEnd(ClusterElement clusterElement)
		{
			var onEndStartCollectionCB = (System.Action)CharacterAnimationController.OnFlyerEnd;
			CharacterAnimationController.StartImpactFX(clusterElement.Tile, onEndStartCollectionCB);
			clusterElement.CollectionDelay = Time.Zero;
		}

		private void OnSkillOverTotally()
		{
			StopListenEventManager();
			// This runs from the skill-over event and again from OnStop; the null check covers a
			// stop before any cluster activated.
			flyerGameObjectsManager?.Dispose();
		}

		private void StartListenEventManager()
		{
			var eventManager = World.GetGlobalComponent<EventManager>();
			eventManager.OnSkillOverTotally += OnSkillOverTotally;
			eventManager.OnTileReplacing += OnTileReplacing;
		}

		private void StopListenEventManager()
		{
			var eventManager = World.GetGlobalComponent<EventManager>();
			eventManager.OnSkillOverTotally -= OnSkillOverTotally;
			eventManager.OnTileReplacing -= OnTileReplacing;
		}

		private void OnTileReplacing(Tile newTile, Tile tileToReplace) => HighlightTile(newTile);

		private void HighlightTile(Tile tile)
		{
			var boardEffectManager = World.GetGlobalComponent<BoardEffects.BoardEffectManager>();
			boardEffectManager.HighlightSkillTile(tile);
		}
	}
}
