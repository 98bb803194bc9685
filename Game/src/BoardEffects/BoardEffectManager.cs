/*
 * Drives the board's visual feedback: selection and hint waves with tile highlighting, skill
 * darkening of board and background, radial fades, and waves and explosion effectors for explosive
 * powerups. OnCreate caches the global components it uses, and OnStart relies on them when it
 * subscribes to game and tile events; OnStop removes those subscriptions. Requests go to
 * TileMovementEffect for motion, TileHighlightManager for highlights, and BoardFader or
 * RadialFader for darkening. The wave references and the hint-tile list tie the show calls to
 * their matching hide calls. Two flags gate behaviour across calls: one blocks hints while a skill
 * darkening runs, the other stops explosions once the level is ending.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using Game.LevelEnd;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Scripts.TapLogic;
using Game.Scripts.Powerups;

namespace Game.BoardEffects
{
	public class BoardEffectManager : Ixtarex.Engine.Component, IFastAccess
	{
		/// <summary>
		/// Holds the hint tiles and also each skill-highlighted darkenable, attachments included.
		/// OnTileAdded checks it so a tile that is already lit is not darkened again. HideHint and
		/// RestoreBoard clear it.
		/// </summary>
		private List<IDarkenable> hintHighlightedTiles = new List<IDarkenable>();
		/// <summary>
		/// The last selection passed to SelectTile. While a selection wave exists, the next
		/// selection is compared against it to find which tiles join or leave the wave.
		/// </summary>
		private List<Tile> selectionTiles = new List<Tile>();

		/// <summary>
		/// Null means no selection wave is running. SelectTile creates it, and ClearSelectedTiles
		/// stops it and sets it back to null, so the next selection starts a new wave at the new
		/// origin.
		/// </summary>
		private BoardWaveEffector selectionWave = null;
		/// <summary>
		/// Set by ShowHint and stopped by HideHint.
		/// </summary>
		private BoardWaveEffector hintWave = null;
		
		/// <summary>
		/// Cleared once the level starts ending and not set again here. Collection waves, cluster
		/// effectors and AddExplosionEffect all check it.
		/// </summary>
		private bool explosionEnabled = true;
		/// <summary>
		/// Set by DarkenTiles and cleared by UndarkenBackground or RestoreBoard. While it is set,
		/// ShowHint does nothing and newly added tiles are darkened to match the board.
		/// </summary>
		private bool skillEffectRunning = false;
		
		private GameLogic gameLogic;
		private EventManager eventManager;
		private BoardFader boardFader;
		private RadialFader radialFader;
		private TileHighlightManager tileHighlightManager;
		private TileMovementEffect tileMovementEffect;
		
		#region Public properties
		
		/// <summary>
		/// These values are read only when the level finishes loading, and UsePermanentWaves must
		/// already be true at OnStart for that load handler to be registered.
		/// </summary>
		[Category("Permanent waves")]
		public bool UsePermanentWaves { get; set; } = false;
		[Category("Permanent waves")]
		public float PermanentWaveFrequency { get; set; } = 0.3f;
		[Category("Permanent waves")]
		public float PermanentWaveAmplitude { get; set; } = 0.2f;
		[Category("Permanent waves")]
		public float PermanentWaveDistanceDelay { get; set; } = 0.2f;
		
		//----------------------------------------------------------
		// Non grouped/categorized properties
		
		public float RadialBoardDarkenInTransitionLength { get; set; } = 0.4f;
		public float RadialDarkenOutTransitionLength { get; set; } = 0.4f;
		public float RadialErosionTarget { get; set; } = 0.95f;
		public float RadialOpacityTarget { get; set; } = 0.8f;
		
		[Category("Skill usage")]
		public float SkillBoardDarkenInTransitionLength { get; set; } = 0.4f;
		[Category("Skill usage")]
		public float SkillDarkenOutTransitionLength { get; set; } = 0.4f;
		[Category("Skill usage")]
		public float SkillTileDarkenFadeTarget { get; set; } = 0.7f;
		[Category("Skill usage")]
		public float SkillDarkenMaxBackgroundFade { get; set; } = 0.6f;
		[Category("Skill usage")]
		public float SkillTileHighlightTransitionInTime { get; set; } = 0.3f;
		[Category("Skill usage")]
		public float SkillTileHighlightTransitionOutTime { get; set; } = 0.3f;
		[Category("Skill usage")]
		public float SkillTileHighlightFadeTarget { get; set; } = 0.75f;
		
		public float LevelEdgeFadeTarget { get; set; } = 0.4f;
		
		//----------------------------------------------------------
		// Tile selection
		[Category("Tile selection")]
		public bool TileSelectEnabled { get; set; } = false;
		[Category("Tile selection")]
		public float TileSelectFadeTarget { get; set; } = 0.7f;
		[Category("Tile selection")]
		public float TileSelectTransitionTime { get; set; } = 0.4f;
		[Category("Tile selection")]
		public float TileDeselectTransitionTime { get; set; } = 0.4f;
		[Category("Tile selection")]
		public BoardWaveEffector.MovementTypes TileSelectWaveMovementType { get; set; } = BoardWaveEffector.MovementTypes.DownOnly;
		[Category("Tile selection")]
		public bool TileSelectWaveStayAtMax { get; set; } = true;
		[Category("Tile selection")]
		public float TileSelectWaveFrequency { get; set; } = 1.0f;
		[Category("Tile selection")]
		public float TileSelectWaveAmplitude { get; set; } = 0.7f;
		[Category("Tile selection")]
		public float TileSelectDistanceDelay { get; set; } = 0.04f;
		[Category("Tile selection")]
		public float TileSelectWaveRampUpTime { get; set; } = 0.1f;
		[Category("Tile selection")]
		public float TileSelectWaveRampDownTime { get; set; } = 0.1f;
		[Category("Tile selection")]
		public float TileSelectShowDelay { get; set; } = 0f;
		[Category("Tile selection")]
		public float TileSelectHideDelay { get; set; } = 0f;

		//----------------------------------------------------------
		// Hint tiles
		[Category("Hints")]
		public float HintShowDelay { get; set; } = 0f;
		[Category("Hints")]
		public float HintHideDelay { get; set; } = 0.5f;
		[Category("Hints")]
		public float HintFadeTarget { get; set; } = 0.7f;
		[Category("Hints")]
		public bool HintWaveStayAtMax { get; set; }
		[Category("Hints")]
		public float HintShowTransitionTime { get; set; } = 0.4f;
		[Category("Hints")]
		public float HintHideTransitionTime { get; set; } = 0.4f;
		[Category("Hints")]
		public BoardWaveEffector.MovementTypes HintWaveMovementType { get; set; } = BoardWaveEffector.MovementTypes.UpOnly;
		[Category("Hints")]
		public float HintWaveFrequency { get; set; } = 1.0f;
		[Category("Hints")]
		public float HintWaveAmplitude { get; set; } = 0.7f;
		[Category("Hints")]
		public float HintDistanceDelay { get; set; } = 0.04f;
		[Category("Hints")]
		public float HintWaveRampUpTime { get; set; } = 0.3f;
		[Category("Hints")]
		public float HintWaveRampDownTime { get; set; } = 0.3f;

		[Category("Powerups")]
		public float PowerupExplosionEffectBlend { get; set; } = 0.5f;
		[Category("Powerups")]
		public float PowerupExplosionWaveFrequency { get; set; } = 1f;
		[Category("Powerups")]
		public float PowerupExplosionWaveAmplitude { get; set; } = 1f;
		[Category("Powerups")]
		public float PowerupExplosionWaveDistanceDelay { get; set; } = 0.1f;
		[Category("Powerups")]
		public bool PowerupExplosionWaveStayAtMax { get; set; } = false;
		[Category("Powerups")]
		public float PowerupExplosionWaveRampUpTime { get; set; } = 0f;
		[Category("Powerups")]
		public float PowerupExplosionWaveRampDownTime { get; set; } = 0f;
		[Category("Powerups")]
		public float PowerupExplosionWaveLength { get; set; } = 1f;
		[Category("Powerups")]
		public BoardWaveEffector.MovementTypes PowerupExplosionWaveMovementType { get; set; } = BoardWaveEffector.MovementTypes.Normal;
		[Category("Powerups")]
		public float PowerupExplosionWaveFalloffDistance { get; set; } = 4f;
		
		#endregion
		
		private const string skillUseProperties = "Skill usage";
		private const string tileSelectionProperties = "Tile selection";
		private const string tileHintProperties = "Hints";
		private const string powerupProperties = "Powerups";
		private const string permanentWaveProperties = "Permanent waves";

		/// <summary>
		/// Every later method uses these cached references, so this must run before OnStart and
		/// before any public call.
		/// </summary>
		protected override void OnCreate()
		{
			gameLogic = World.GetGlobalComponent<Scripts.GameLogic>();
			eventManager = World.GetGlobalComponent<EventManager>();
			boardFader = World.GetGlobalComponent<BoardFader>();
			radialFader = World.GetGlobalComponent<RadialFader>();
			tileHighlightManager = World.GetGlobalComponent<TileHighlightManager>();
			tileMovementEffect = World.GetGlobalComponent<TileMovementEffect>();
		}

		/// <summary>
		/// The skill-over event goes straight to RestoreBoard, which undoes the darkening, the
		/// highlights and the skill flag together.
		/// </summary>
		public override void OnStart()
		{
			gameLogic.OnLevelEnding += OnLevelEnding;
			eventManager.OnTileAdded += OnTileAdded;
			eventManager.OnTileCollected += OnTileCollected;
			eventManager.OnSkillOver += RestoreBoard;
			eventManager.BeforeClusterCollectionStarted += BeforeClusterCollectionStarted;

			// If we want our waves to be permanent, we need to wait for the level to load first
			if (UsePermanentWaves)
			{
				Level level = World.GetGlobalComponent<Level>();
				level.OnLevelLoaded += Level_OnLevelLoaded;
			}
		}

		/// <summary>
		/// Adds two permanent waves, one from the minimum corner and one from the maximum corner of
		/// the safe area, with Z flattened to 0. Each wave covers the balls available at load time.
		/// Tiles added later join through OnTileAdded.
		/// </summary>
		private void Level_OnLevelLoaded()
		{
			Level level = World.GetGlobalComponent<Level>();

			// These waves are permanent (ie always on)
			if (UsePermanentWaves)
			{
				AxisBox3 safeArea = level.SafeArea;
				List<Tile> ballList = level.AvailableBalls.ToList();
				
				tileMovementEffect.AddPermanentWave(safeArea.MinEdge.WithZ(0f), ballList, PermanentWaveFrequency, PermanentWaveAmplitude, PermanentWaveDistanceDelay);
				tileMovementEffect.AddPermanentWave(safeArea.MaxEdge.WithZ(0f), ballList, PermanentWaveFrequency, PermanentWaveAmplitude, PermanentWaveDistanceDelay);
			}
		}

		public override void OnStop()
		{
			gameLogic.OnLevelEnding -= OnLevelEnding;
			eventManager.OnTileAdded -= OnTileAdded;
			eventManager.OnTileCollected -= OnTileCollected;
			eventManager.OnSkillOver -= RestoreBoard;
			eventManager.BeforeClusterCollectionStarted -= BeforeClusterCollectionStarted;
		}
		
		/// <summary>
		/// Turns off explosion effects for the rest of the level.
		/// </summary>
		private void OnLevelEnding(LevelEndSequence sequence)
		{
			explosionEnabled = false;
		}
		
		/// <summary>
		/// While a selection wave exists, it is updated by difference instead of being rebuilt, and
		/// its origin stays where it was created. For example, going from {A,B,C} to {B,C,D}
		/// removes A and adds D, but only if D is a ball. Highlighting is updated even when
		/// TileSelectEnabled is false.
		/// </summary>
		public void SelectTile(Tile selectedTile, List<Tile> tilesInSelection)
		{
			if (TileSelectEnabled)
			{
				// Update the current selection wave
				if (selectionWave != null)
				{
					tileMovementEffect.RemoveTilesFromWave(selectionWave, selectionTiles.Except(tilesInSelection).ToList());
					tileMovementEffect.AddTilesToWave(selectionWave, tilesInSelection.Except(selectionTiles).Where(tile => tile.IsBall).ToList(), false);
				}
				else // We don't have a selection wave, so create one
				{
					selectionWave = tileMovementEffect.AddWaveEffector(selectedTile.GameObject.WorldPosition, tilesInSelection.Where(tile => tile.IsBall).ToList(),
						TileSelectWaveMovementType, TileSelectWaveStayAtMax, TileSelectWaveFrequency, TileSelectWaveAmplitude, TileSelectDistanceDelay, TileSelectWaveRampUpTime, TileSelectWaveRampDownTime, 0f, World.TotalTime);
				}
			}
			
			// Update the current selection highlighting
			selectionTiles = tilesInSelection;
			tileHighlightManager.SetSelection(selectedTile, tilesInSelection, TileSelectTransitionTime, TileSelectFadeTarget,
				TileDeselectTransitionTime, TileSelectShowDelay, TileSelectHideDelay, TileSelectDistanceDelay);
		}
		
		/// <summary>
		/// The wave stops at the current time. A null argument skips the highlight reset, while the
		/// wave is stopped either way.
		/// </summary>
		public void ClearSelectedTiles(IEnumerable<Tile> selectedTiles)
		{
			if (selectionWave != null)
			{
				tileMovementEffect.StopMotion(selectionWave, World.TotalTime);
				selectionWave = null;
			}
			
			if (selectedTiles != null)
			{
				selectedTiles.ForEach(delegate (Tile selectedTile)
				{
					tileHighlightManager.ResetTileHighlight(selectedTile, TileDeselectTransitionTime, TileSelectHideDelay, false);
				});
			}
		}
		
		/// <summary>
		/// Does nothing for a null or empty list or during a skill darkening. The wave starts at
		/// the first hint tile and covers every hint tile, with no ball filter. This call replaces
		/// the stored wave reference and does not stop the previous one.
		/// </summary>
		public void ShowHint(List<Tile> hintTiles)
		{
			if (!skillEffectRunning && (hintTiles?.Any() ?? false))
			{
				hintWave = tileMovementEffect.AddWaveEffector(hintTiles[0].GameObject.WorldPosition, hintTiles, HintWaveMovementType,
					HintWaveStayAtMax, HintWaveFrequency, HintWaveAmplitude, HintDistanceDelay, HintWaveRampUpTime, HintWaveRampDownTime, 0f, World.TotalTime);
				tileHighlightManager.SetSelection(hintTiles[0], hintTiles, HintShowTransitionTime, HintFadeTarget,
					HintHideTransitionTime, HintShowDelay, HintHideDelay, HintDistanceDelay);
				
				hintHighlightedTiles.AddRange(hintTiles);
			}
		}
		
		/// <summary>
		/// Adds an explosion effector only when the cluster's first tile is an explosive powerup,
		/// explosions are still enabled and the blend is positive. The blend is used only as an
		/// on/off gate here; its value is not passed on.
		/// </summary>
		void BeforeClusterCollectionStarted(Cluster cluster, bool hasFollowUp)
		{
			if (cluster.FirstTile?.IsPowerup == true && cluster.FirstTile.GetComponent<Powerup>() is Explosive && explosionEnabled)
			{
				if (PowerupExplosionEffectBlend > 0f)
				{
					tileMovementEffect.AddExplosionEffector(cluster, true);
				}
			}
		}
		
		/// <summary>
		/// Uses no transition and no delay, and passes Time.Zero as the wave's stop time instead of
		/// a time based on the current clock.
		/// </summary>
		public void HideHintInstantly()
		{
			HideHint(0f, 0f, Time.Zero);
		}
		
		/// <summary>
		/// The wave stops HintHideDelay after the current time, the same moment the highlight fade
		/// begins. With the default 0.5, the wave stops half a second after this call.
		/// </summary>
		public void HideHint()
		{
			HideHint(HintHideTransitionTime, HintHideDelay, World.TotalTime + Time.FromSeconds(HintHideDelay));
		}
		
		/// <summary>
		/// Resets every tile highlight, not only the hint tiles, so selection highlights fade as
		/// well.
		/// </summary>
		private void HideHint(float hintHideTransitionTime, float hintHideDelay, Time stopMotionResetTime)
		{
			tileHighlightManager.ResetAllTileHighlights(hintHideTransitionTime, hintHideDelay, false);
			if (hintWave != null)
			{
				tileMovementEffect.StopMotion(hintWave, stopMotionResetTime);
			}
			hintHighlightedTiles.Clear();
		}
		
		public void DarkenTiles()
		{
			DarkenTiles(SkillBoardDarkenInTransitionLength);
		}
		
		/// <summary>
		/// The board fade uses the given transition time, but the highlight reset always uses
		/// SkillBoardDarkenInTransitionLength. Setting the flag blocks hints until the board is
		/// restored.
		/// </summary>
		public void DarkenTiles(float transitionTime)
		{
			boardFader.DarkenBoard(transitionTime, SkillDarkenMaxBackgroundFade, SkillTileDarkenFadeTarget);
			tileHighlightManager.ResetAllTileHighlights(SkillBoardDarkenInTransitionLength, 0f, true);
			
			// Pause any waves
			tileMovementEffect.StopAllMotions(World.TotalTime, false);
			
			skillEffectRunning = true;
		}
		
		/// <summary>
		/// Uses the darken-in length and leaves the skill flag set; UndarkenBackground or
		/// RestoreBoard clears it.
		/// </summary>
		public void UndarkenTiles()
		{
			boardFader.RestoreTiles(SkillBoardDarkenInTransitionLength);
		}
		
		public void DarkenBackground()
		{
			boardFader.DarkenBackground(SkillBoardDarkenInTransitionLength, SkillDarkenMaxBackgroundFade);
		}
		
		public void UndarkenBackground()
		{
			boardFader.RestoreBoard(SkillDarkenOutTransitionLength);
			skillEffectRunning = false;
		}
		
		public void DarkenRadialWithErosion()
		{
			radialFader.DarkenRadialWithErosion(RadialBoardDarkenInTransitionLength, RadialErosionTarget);
		}
		
		public void RestoreRadialWithErosion()
		{
			radialFader.RestoreRadialWithErosion(RadialDarkenOutTransitionLength);
		}
		
		public void DarkenRadialWithOpacity()
		{
			radialFader.DarkenRadialWithOpacity(RadialBoardDarkenInTransitionLength, RadialOpacityTarget);
		}
		
		public void RestoreRadialWithOpacity()
		{
			radialFader.RestoreRadialWithOpacity(RadialDarkenOutTransitionLength);
		}
		
		public void ResetTile(IDarkenable tile)
		{
			boardFader.ResetTile(tile);
		}
		
		/// <summary>
		/// Lights the tile and each of its attachments, records them in the highlighted list, and
		/// removes their darkening so they stand out from the darkened board.
		/// </summary>
		public void HighlightSkillTile(Tile tile)
		{
			HighlightDarkenable(tile);

			HighlightAttachments(tile);
		}
		
		private void HighlightDarkenable(IDarkenable darkenable)
		{
			tileHighlightManager.LightUpTile(darkenable, SkillTileHighlightTransitionInTime, SkillTileHighlightFadeTarget, 0f);
			hintHighlightedTiles.Add(darkenable);
			boardFader.ResetTile(darkenable);
		}
		
		private void HighlightAttachments(Tile tile)
		{
			foreach (IDarkenable attachment in tile.Attachments)
			{
				HighlightDarkenable(attachment);
			}
		}
		
		/// <summary>
		/// Ends a skill effect: the board fades back, all highlights reset and the list and flag
		/// are cleared, so hints can show again.
		/// </summary>
		public void RestoreBoard()
		{
			boardFader.RestoreBoard(SkillDarkenOutTransitionLength);
			tileHighlightManager.ResetAllTileHighlights(SkillTileHighlightTransitionOutTime, 0f, false);
			hintHighlightedTiles.Clear();
			skillEffectRunning = false;
		}
		
		/// <summary>
		/// A new tile joins every permanent wave. During a skill darkening, a tile that is not
		/// already highlighted is darkened too.
		/// </summary>
		private void OnTileAdded(Tile newTile)
		{
			// Permanent boardwaves
			if (UsePermanentWaves)
			{
				tileMovementEffect.PermanentWaves.ForEach(delegate (BoardWaveEffector permanentWave)
				{
					tileMovementEffect.AddTileToWave(permanentWave, newTile, true);
				});
			}

			if (skillEffectRunning)
			{
				if (!hintHighlightedTiles.Contains(newTile))
				{
					boardFader.AddTileToCurrent(newTile); // This is because the collect delay might let the tile appear again mid-skill darken
				}
			}
		}
		
		/// <summary>
		/// The tile is first removed from the fader and the highlight manager so they no longer
		/// hold it. An explosive powerup then sends a wave across the board from its position,
		/// timed by its tap delay.
		/// </summary>
		private void OnTileCollected(Tile tile, bool replaced)
		{
			// We want to add explosion waves to explosive powerups consumed by cluster collection
			boardFader.RemoveDestroyedTile(tile);
			tileHighlightManager.RemoveDestroyedTile(tile);
			
			if (explosionEnabled && tile.IsPowerup && tile.GetComponent<Powerup>() is Explosive)
			{
				AddBoardWaveEffect(tile.GameObject.WorldPosition, new BoardWaveEffect()
				{
					MovementType		= PowerupExplosionWaveMovementType,
					StayAtMax			= PowerupExplosionWaveStayAtMax,
					Frequency			= PowerupExplosionWaveFrequency,
					Amplutide			= PowerupExplosionWaveAmplitude,
					DistanceDelay		= PowerupExplosionWaveDistanceDelay,
					RampUpTime			= PowerupExplosionWaveRampUpTime,
					RampDownTime		= PowerupExplosionWaveRampDownTime,
					FalloffDistance 	= PowerupExplosionWaveFalloffDistance,
					TimedTapDelay		= tile.GetComponent<Powerup>().TimedTapDelay,
					ExplosionWaveLength = Time.FromSeconds(PowerupExplosionWaveLength)
				});
			}
		}

		/// <summary>
		/// Creates a wave over all currently available balls that starts after TimedTapDelay and
		/// stops ExplosionWaveLength after that start. For example, with a delay of 0.2 s and a
		/// length of 1 s at time T, the wave starts at T+0.2 and stops at T+1.2. The stop is
		/// scheduled only if a wave was created.
		/// </summary>
		public void AddBoardWaveEffect(Vector3 originPosition, BoardWaveEffect effect)
		{
			BoardWaveEffector wave = tileMovementEffect.AddWaveEffector(originPosition, World.GetGlobalComponent<Level>().AvailableBalls.ToList(), effect.MovementType,
				effect.StayAtMax, effect.Frequency, effect.Amplutide, effect.DistanceDelay, effect.RampUpTime, effect.RampDownTime, effect.FalloffDistance, World.TotalTime + effect.TimedTapDelay);
			if (wave != null)
			{
				tileMovementEffect.StopMotion(wave, World.TotalTime + effect.TimedTapDelay + effect.ExplosionWaveLength);
			}
		}

		/// <summary>
		/// A force whose absolute value is at most 0.0001 is ignored, such as 0 or 0.00005. A
		/// negative force above that magnitude still adds an effector.
		/// </summary>
		public void AddExplosionEffect(Vector3 worldPosition, float forceMultiplier)
		{
			if (GameMath.Abs(forceMultiplier) > 0.0001f && explosionEnabled)
			{
				tileMovementEffect.AddExplosionEffector(worldPosition, Time.Zero, forceMultiplier);
			}
		}
		
		/// <summary>
		/// Darkening and restoring both pass LevelEdgeFadeTarget.
		/// </summary>
		public void DarkenLevelObjects()
		{
			boardFader.DarkenLevelObjects(LevelEdgeFadeTarget);
		}
		
		public void RestoreLevelObjects()
		{
			boardFader.RestoreLevelObjects(LevelEdgeFadeTarget);
		}
	}
	
}
