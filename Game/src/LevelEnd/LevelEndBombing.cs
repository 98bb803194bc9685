/*
 * At level end, this cluster provider turns leftover moves into bombs and rockets placed on
 * randomly chosen non-scarce tiles. Init sizes both counts and picks the tiles, and it must run
 * before CanActivate because it sets level. Activate starts a coroutine that sends one flyer per
 * cluster tile and spends moves at a fixed pace. The cluster system then asks this class for
 * per-tile delays and replacement templates. Each replaced tile gets a timed tap, scheduled after
 * the flyers finish and staggered one after another.
 */
using Ixtarex.Aspects;
using Ixtarex.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Game.Flyer;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Scripts.TapLogic;
using Game.VFX;
using Ixtarex.Engine;

namespace Game.LevelEnd
{
    public class LevelEndBombing : ClusterProviderBase, IFastAccess
	{
		public bool Canceled { get; private set; } = false;

		private Level level;

		private int bombCount = 0;

		private int rocketCount = 0;

		private int flyers = 0;

		private List<Tile> affectedTiles;

		private int replaceCounter = 0;

		private int timedTapCounter = 0;

		private List<Tile> generatedPowerups;

		private Coroutine dispensing;

		private Time flyersEndAt;

	    public override ClusterProviderType ProviderType => ClusterProviderType.LevelendBombing;

	    [Description("Number of bombs to spawn")]
		public int BombCount => bombCount;

	    [Description("Number of rockets to spawn")]
		public int RocketCount => rocketCount;

	    [Description("Number of moves to spawn bomb")]
		public int BombMoveCost { get; set; }

		[FileName("Flyer template", "*.tx")]
		public string FlyerTemplateName { get; set; }

		public string ImpactTemplateName { get; set; }

	    [FileName("Bomb template", "*.tx")]
		public string BombTemplateName { get; set; }

		public string RocketTemplateName { get; set; }

		public Time DispenseTimeOffset { get; set; }
		public Time ExplodeTimeOffset { get; set; }

		public Time FinishDelay { get; set; }

		public Time FlyDuration { get; set; }

		public event EventHandler OnBombExploded;

		public void Init(int remainingMoves)
		{
			Enabled = false;
			level = World.GetGlobalComponent<Level>();
			var availableTiles = level.AvailableBalls.Where(t => !t.IsScarce);
			// Bombs are capped by how many whole move costs fit in the remaining moves and by the
			// tiles available. Example: 10 moves, cost 3, 20 tiles gives min(3,20)=3, and the
			// check below lowers that to 2.
			bombCount = GameMath.Min(remainingMoves / BombMoveCost, availableTiles.Count());
			if (bombCount > 1 && bombCount < 4)
			{
				// Generate less bombs so the movecost won't be useless or too valuable (if bomb count is 4 the 3 movecost should be used)
				bombCount--;
			}
			// Moves not spent on bombs become rockets, one move each, capped by the tiles left
			// after the bombs. Continuing the example: min(10-6, 20-2) = 4 rockets, so 6 tiles are
			// taken.
			rocketCount = GameMath.Min(remainingMoves - BombCount * BombMoveCost, availableTiles.Count() - BombCount);
			// A tile's position in this shuffled list sets its delay in CalcDelay.
			affectedTiles = availableTiles.Shuffle().Take(bombCount + rocketCount).ToList();
			generatedPowerups = new List<Tile>();
		}

		public bool CanActivate(Cluster cluster)
		{
			// This refuses a second activation while the dispense coroutine runs or while the
			// level is collecting.
			return !Enabled && !level.IsCollecting && cluster != null && cluster.Any();
		}

		public void Activate(Cluster cluster)
		{
			Enabled = true;
			dispensing = GameObject.AddComponent<Coroutine>(UpdateDispense(cluster));
		}

		public void Cancel()
		{
			// Canceled also suppresses the impact VFX of flyers that land after cancellation.
			Canceled = true;
			dispensing?.Cancel();
		}


		private IEnumerator UpdateDispense(Cluster cluster)
		{
			var gameLogic = World.GetGlobalComponent<GameLogic>();

			foreach (var tile in cluster.TilesInCluster)
			{
				var targetPosition = new FlyerPosition(tile.GameObject);
                // The intro delay uses the count of flyers already created, so with a 0.2s offset
                // the third flyer starts at 0.4s.
                World.GetGlobalComponent<EventManager>().CreateFlyer?.Invoke(new EventManager.FlyerParameters
				{
					TemplateFilename = FlyerTemplateName,
					StartPosition = new FlyerPosition("LevelEndBombing"),
					TargetPosition = targetPosition,
					FlyDurationOverride = FlyDuration,
					UseRandomOffsetCurve = true,
					IntroDelay = DispenseTimeOffset * flyers,
					MovementType = EventManager.FlyerParameters.FlyerMovementType.Linear,
					SfxAction = "sfx_meteor_frenzy",
					OnComplete = () =>
                    {
                        if (World.PlayMode == PlayMode.Stopped) return;
                        // The final wait loop in the coroutine depends on this decrement pairing
                        // with the increment made after each flyer is created.
                        flyers--;
                        // Create impact vfx also
                        if (!string.IsNullOrEmpty(ImpactTemplateName) && !Canceled)
                        {
                            World.GetGlobalComponent<EventManager>().CreateVFX?.Invoke(ImpactTemplateName,
                                targetPosition, impactVfxObj =>
                                {
                                    var anim = impactVfxObj?.GetComponent<EmbeddedAnimatorComponent>();
                                    // An impact instance with an embedded animator is left to
                                    // play; one without is returned to the VFX pool at once.
                                    if (anim != null) return;
                                    World.GetGlobalComponent<VFXPoolManager>()?.DestroyVfxInstance(impactVfxObj);
                                });
                        }
                    },
					CancellationToken = CancellationToken
				}, null);
                flyers++;
			}
			// This is the estimated landing time of the last flyer. With 5 flyers, a 0.2s offset
			// and a 1s flight, it is now plus 2s.
			flyersEndAt = World.TotalTime + DispenseTimeOffset * flyers + FlyDuration;
			
			var i = 0;
			while (i < cluster.TilesInCluster.Count())
			{
				// Each of the first bombCount steps spends BombMoveCost moves and every later step
				// spends one, matching the split made in Init.
				foreach(var move in Enumerable.Range(0, i < bombCount ? BombMoveCost : 1))
				{
					gameLogic.Move(null);
				}

				var endTime = World.TotalTime + DispenseTimeOffset;
				while (World.TotalTime < endTime)
				{
					yield return null; // use simple dt by gameObject
				}
				i++;
			}
			while (flyers > 0)
			{
				yield return null;
			}
			Enabled = false;
		}

		public override IEnumerable<Tile> GetAffectedTiles() => affectedTiles;

		/// <summary>
		/// The delay grows with the list index, so each replacement lines up with its own flyer's
		/// arrival.
		/// </summary>
		public override Time CalcDelay(Tile tile, int affectedTilesCount) => affectedTiles.IndexOf(tile) * DispenseTimeOffset + FlyDuration;

		public override string GetReplaceTilesTo(Tile tile)
		{
			// The first bombCount calls return the bomb template and later calls return the rocket
			// template.
			var template = replaceCounter < bombCount ? BombTemplateName : RocketTemplateName;
			replaceCounter++;
			return template;
		}

		public override EndingAction GetActionOnEnd(Tile tile)
		{
			return EndingAction.Replace;
		}

		public override void OnTileReplaced(Tile replacedTo)
		{
            var remainingTimeToGenerate = (flyersEndAt - World.TotalTime).Seconds;
            // Explosions start once the flyers end and are then spaced by ExplodeTimeOffset.
            // Example: flyers end in 1.5s with a 0.3s offset, so the third replaced tile explodes
            // after 2.1s.
            var delayToExplode = ExplodeTimeOffset.Seconds * timedTapCounter + remainingTimeToGenerate;
			timedTapCounter++;
			World.GetGlobalComponent<FreeBlastTapLogic>().TimedTap(replacedTo, delayToExplode);

			generatedPowerups.Add(replacedTo);
			// Collecting each generated power-up raises OnBombExploded.
			replacedTo.OnBeingCollected += _ => OnBombExploded?.Invoke(this, EventArgs.Empty);
		}
	}
}
