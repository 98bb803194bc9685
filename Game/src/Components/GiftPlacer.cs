using System.Collections.Generic;
using System.Linq;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Scripts.Stages;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Components
{
	public class GiftPlacer : Component
	{
		/// <summary>
		/// The object for the container having the gift in it.
		/// </summary>
		/// <remarks>
		/// This object can be a model as TX.
		/// </remarks>
		[FileName("All", "*.tx")]
		public string GiftTemplateName { get; set; } = null;

		/// <summary>
		/// Gifts are placed each time a stage transition finishes, and old marks are removed when a
		/// level starts.
		/// </summary>
		public override void OnStart()
		{
			// Handle level start on each stages:
			EventManager manager = World.GetGlobalComponent<EventManager>();
			manager.OnStageTransitionFinished += PlaceGifts;

			// make the level to erase marks at the start of the game:
			EventManager manager2 = World.GetGlobalComponent<EventManager>();
			manager2.OnLevelStarted += RemoveMarks;
		}

		/// <summary>
		/// Removes exactly the handlers added in OnStart, so a stopped component receives no more
		/// events.
		/// </summary>
		public override void OnStop()
		{
			// Handle level start on each stages:
			EventManager manager = World.GetGlobalComponent<EventManager>();
			manager.OnStageTransitionFinished -= PlaceGifts;

			// erase marks at the start of the game:
			EventManager manager2 = World.GetGlobalComponent<EventManager>();
			manager2.OnLevelStarted -= RemoveMarks;
		}

		void RemoveMarks()
		{
			Level theLevel = World.GetGlobalComponent<Level>();

			// Only containers with GiftContent are searched, whether or not MayContainGift is set.
			IEnumerable<Container> containersWithGiftPlaces =
				World
				.EnumerateActiveComponents<Container>(ComponentGroupOptions.Default)
				.Where(container => container.GetComponent<GiftContent>() != null);

			foreach ( Container container in containersWithGiftPlaces )
			{
				// Every child named "GiftMark" is destroyed, so one container may lose several
				// marks.
				container.GameObject.Children
				.Where(children => children.Name == "GiftMark")
				.ForEach(x =>
				{
					x?.Destroy();
				});
			}

		}

		protected void PlaceGifts(Stage stage)
		{
			FillContainers(
				containers:
					GetFillableContainers(),
				amountToPlace:
					GetAmountToPlace(stage));
		}

		/// <summary>
		/// A stage without GiftAmountOnStage gives 0, which places nothing.
		/// </summary>
		int GetAmountToPlace(Stage targetStage) => targetStage.GameObject
			.GetComponent<GiftAmountOnStage>()?
			.GiftAmountToPlace
			?? 0;

		IEnumerable<Container> GetFillableContainers() => GetFillableTiles()
			.Select(tile => tile.GetComponent<Container>());

		IEnumerable<Tile> GetFillableTiles()
		{
			// Find the current level to start searching from:
			Level level = World.GetGlobalComponent<Level>();
			var tilesOnStage =  level.GetTilesOnStage(true, false, true);
			var fillableTiles = tilesOnStage
				.Where(tile => tile.GetComponent<Container>()?.GetComponent<GiftContent>()?.MayContainGift ?? false);
			return fillableTiles;
		}

		void FillContainers(IEnumerable<Container> containers, int amountToPlace)
		{
			// Returns before the clearing step below, so templates set earlier remain.
			if ( containers == null || !containers.Any() || amountToPlace == 0 )
			{
				return;
			}

			List<Container> results = new List<Container>();
			// With 5 fillable containers, an amount of 2 fills 2 of them; an amount of 8 fills all
			// 5 and then stops.
			for ( int i = 0; i < amountToPlace; ++i )
			{
				// Except also drops duplicates, so no container is picked twice.
				var unselectedContainers = containers.Except(results);
				if ( !unselectedContainers.Any() )
				{
					break;
				}
				Container rc = unselectedContainers.Pick(RandomType.Default);
				results.Add(rc);
				rc.ContainedTemplateName = GiftTemplateName;
			}

			// Containers that were not picked have their template name set to null, so gifts from
			// a previous stage do not carry over.
			containers.Except(results).ForEach(rc => rc.ContainedTemplateName = null);
		}
	}
}
