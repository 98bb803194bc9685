/*
 * When hit, sends flyers carrying copies of a mark template to random replaceable tiles, one flyer
 * per tile. The batch is capped by how many marks the level's tile conditions still need, minus
 * the tiles already marked. On start, it loads the template once to learn the mark's tag. Once a
 * stage transition covering its position finishes, it listens to the board and victory conditions
 * for that tag. Either a fulfilled condition or the final landing flyer of a batch that covers the
 * remaining need plays the "destroy" clip, and the box discards its own tile when that clip ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;

using Game.Components;
using Game.DataTables;
using Game.Scripts.Events;
using Game.Scripts.Conditions;
using Game.Scripts.BoardElements;
using Game.Scripts.Stages;
using Game.Scripts.TapLogic;
using Game.Utils;

namespace Game.Scripts.PostBox
{
    [B]
    public class PostBox : Component, IHittable
    {
		public string MarkTemplateName { get; set; }
		public int BoardFlyerDelayMS { get; set; }
		public int FlyerCount { get; set; } = 1;
		public int DelayBetweenFlyersMS { get; set; }
		public Time FlyDurationOverride { get; set; } = Time.Zero;
		public Tile Tile { get; set; }
		public GameObject FlyerStartingPoint { get; set; }
		
		private string markTag;
		private EventManager EventManager => World.GetGlobalComponent<EventManager>();
		private Level Level => World.GetGlobalComponent<Level>();

		/// <summary>
		/// This counts tiles, not marks: a tile with two matching attachments counts once.
		/// </summary>
		private int MarksOnLevel => Level.AllTiles.Count(t => t.Attachments.Find(a => a.Tag == markTag) != null);
		private int MarksNeededForCondition => conditions.Sum(c => c.RemainingNumberOfTilesNeeded(markTag, true));
		/// <summary>
		/// This can be zero or negative when the board already holds enough marks, for example 5
		/// needed and 6 present gives -1.
		/// </summary>
		private int MarkSpawnCount => MarksNeededForCondition - MarksOnLevel;

		/// <summary>
		/// For example, FlyerCount 1 with 3 needed and 2 on the level gives a spawn count of 1, so
		/// this hit is treated as the last.
		/// </summary>
		private bool IsLastRemained => MarkSpawnCount <= FlyerCount;

		private AnimationActivator activator;
		private IEnumerable<TileCollectionCondition> conditions;
		public override void OnStart()
		{
			SetupMarkCreamTag();
			activator = GetComponent<AnimationActivator>();
			EventManager.OnStageTransitionFinished += OnStageTransitionFinished;
		}
		public override void OnStop()
		{
			EventManager.OnStageTransitionFinished -= OnStageTransitionFinished;
		}
		private void OnStageTransitionFinished(Stage stage)
		{
			if(stage.IsPointOnStage(LevelEditorHelper.ToVector2(GameObject.WorldPosition)))
			{
				// Unsubscribing here means conditions are hooked only for the first finished
				// transition whose stage contains this box.
				EventManager.OnStageTransitionFinished -= OnStageTransitionFinished;
				conditions = Level.GetBoardAndVictoryConditions(markTag);
				conditions.ForEach(c => c.TileConditionFulfilled += TileConditionFulfilled);
			}
		}

		private void TileConditionFulfilled(string tag)
		{
			// Unhooks every condition before starting the destroy clip, so later condition reports
			// do not retrigger it.
			conditions.ForEach(c => c.TileConditionFulfilled -= TileConditionFulfilled);
			activator.OnClipEnd += OnClipEnd;
			activator.TriggerEvent("destroy");
		}

		private void SetupMarkCreamTag()
		{
			// The template is instantiated only to read its Tag component, and the copy is
			// destroyed straight away.
			var markObject = GameObject.AddGameObjectFromFile(MarkTemplateName);
			markTag = markObject.GetComponent<Tag>().TagName;
			markObject.Destroy();
		}
		public void Hit(ClusterProviderType clusterProviderType)
		{
			if (IsLastRemained)
			{
				// Disables every post box tile in the safe area, which includes this one when its
				// tile is there. CreateFlyer still runs afterwards, so the current hit still sends
				// its flyers.
				Level.TilesOnStageInSafeArea.ForEach(t => t.GetComponent<PostBox>()?.DisableCollecting());
			}
			CreateFlyer();
		}
		private void CreateFlyer()
		{
			var level = World.GetGlobalComponent<Level>();
            var stagedLevel = World.GetGlobalComponent<StagedLevel>();

            // No flyers are created while the staged level is in transition.
            if (!stagedLevel.IsInTransition)
			{
				// For example, FlyerCount 3 with 2 marks still needed gives 2.
				var numberOfFlyersToSpawn = Math.Min(FlyerCount, MarkSpawnCount);
				var tiles = level.GetRandomReplaceableTiles(numberOfFlyersToSpawn);
				// The box plays "open" only when at least one target tile was found.
				if(tiles.Count > 0)
				{
					activator.TriggerEvent("open");
				}
				// This is decided before any flyer lands, counting the tiles chosen now as if they
				// were already marked.
				bool fulFillsCondition = (MarksOnLevel + tiles.Count) >= MarksNeededForCondition;

				int i = 0;
				foreach(var tile in tiles)
				{
					// For example, a 200 ms board delay and 100 ms between flyers makes the third
					// flyer (i = 2) wait 400 ms.
					var calculatedFlyerDelay = BoardFlyerDelayMS + i * DelayBetweenFlyersMS;
					GameObject go = GameObject.AddGameObjectFromFile(MarkTemplateName);
					// The mark stays disabled until its flyer completes and it is attached.
					go.Enabled = false;
					Action onFlyerStarted = null;
                    Action additionalOnComplete = null;
                    // Only the last flyer of the batch closes the box when it starts. If the batch
                    // meets the need, it also runs the fulfilled handling after landing.
                    if (tiles.Count - 1 == i)
					{
						onFlyerStarted = () => { activator.TriggerEvent("close"); };
						if (fulFillsCondition)
						{
							additionalOnComplete = () => TileConditionFulfilled(markTag);
						}
                    }
					Action onComplete = () => 
					{ 
						tile.Attach(go.GetComponent<Attachment>()); 
						go.Enabled = true;
						additionalOnComplete?.Invoke();
					};
					GameObject letter = go.GetChildByName("mesh_envelope");

					go.GetComponent<Attachment>().CreateFlyer(FlyerStartingPoint, tile.GameObject, letter.LocalPosition, FlyDurationOverride, false,
						calculatedFlyerDelay,
						CreateOptions.CreateHierarchy | //necessary to call OnStart on sib
						CreateOptions.Static,
						onFlyerStarted, onComplete);
					i++;
				}
			}
		}

		private void OnClipEnd()
		{
			activator.OnClipEnd -= OnClipEnd;
			// The box removes its own tile from the level once the destroy clip finishes.
			Level.SilentDiscardTile(GetComponent<Tile>());
		}

		private void DisableCollecting()
		{
			Tile.IsSensitive = false;
			Tile.Explodable = false;
			Tile.Enabled = false;
		}
	}
}
