/*
 * Tracks which tiles are lit up, and a per-tile delay based on distance from the selection origin.
 * SetSelection dims tiles that left the selection and lights newly added ones, staggering each by
 * its distance delay. LightUpTile records a tile, and ResetTileHighlight forgets it and its stored
 * delay when sending it back to normal.
 */
using Game.Scripts;
using Ixtarex.Engine;
using System.Collections.Generic;
using System.Linq;

namespace Game.BoardEffects
{
	public class TileHighlightManager : Component
	{
		private HashSet<IDarkenable> litUpTiles = new HashSet<IDarkenable>();
		private Dictionary<IDarkenable, float> distanceDelays = new Dictionary<IDarkenable, float>();

		public void RemoveDestroyedTile(Tile obj)
		{
			if (litUpTiles.Contains(obj))
			{
				litUpTiles.Remove(obj);
			}
		}

		public void SetSelection(Tile origin, List<Tile> tilesInSelection, float showTransitionTime, float fadeTarget, float hideTransitionTime, float showInitialDelay, float hideInitialDelay, float distanceDelay)
		{
			// Removed tiles are collected first so the set is not changed while it is being
			// queried. ExceptWith then drops them even when ResetTileHighlight skipped one for
			// lacking TileLightUp.
			List<IDarkenable> missingSelection = litUpTiles.Where(highlightedTile => !tilesInSelection.Contains(highlightedTile)).ToList();
			missingSelection.ForEach(highlightedTile => ResetTileHighlight(highlightedTile, hideTransitionTime, hideInitialDelay, false));
			litUpTiles.ExceptWith(missingSelection);

			foreach (Tile tile in tilesInSelection)
			{
				// Refreshed for every selected tile, including ones already lit, so a later hide
				// uses the delay from the newest origin.
				distanceDelays[tile]= CalculateDistanceDelay(tile, origin.GameObject.WorldPosition, distanceDelay);
				if (!litUpTiles.Contains(tile))
				{
					LightUpTile(tile, showTransitionTime, fadeTarget, showInitialDelay + distanceDelays[tile]);
				}
			}
		}

		/// <summary>
		/// Tiles without TileLightUp are ignored and never recorded as lit.
		/// </summary>
		public void LightUpTile(IDarkenable tile, float transitionTime, float fadeTarget, float initialDelay)
		{
			if (tile.TileLightUp != null)
			{
				tile.TileLightUp.LightUp(transitionTime, fadeTarget, false, 0f, 0f, initialDelay);
				litUpTiles.Add(tile);
			}
		}

		public void ResetTileHighlight(IDarkenable tile, float transitionTime, float initialDelay, bool ignoreDelays = false)
		{
			if (tile.TileLightUp != null && litUpTiles.Contains(tile))
			{
				// If no delay is stored, TryGetValue leaves distanceDelay at 0, so only
				// initialDelay applies.
				if (distanceDelays.TryGetValue(tile, out float distanceDelay))
				{
					distanceDelays.Remove(tile);
				}
				tile.TileLightUp.BackToNormal(transitionTime, ignoreDelays ? 0f : (initialDelay + distanceDelay));
				litUpTiles.Remove(tile);
			}
		}

		public void ResetTileHighlights(IEnumerable<IDarkenable> tiles, float transitionTime, float initialDelay, bool ignoreDelays = false)
		{
			foreach (IDarkenable tile in tiles)
			{
				ResetTileHighlight(tile, transitionTime, initialDelay, ignoreDelays);
			}
		}

		public void ResetAllTileHighlights(float transitionTime, float initialDelay, bool ignoreDelays = false)
		{
			// Iterates a copy because ResetTileHighlight removes entries from litUpTiles.
			ResetTileHighlights(new List<IDarkenable>(litUpTiles), transitionTime, initialDelay, ignoreDelays);
		}

		private float CalculateDistanceDelay(Tile tile, Vector3 fromPosition, float distanceBasedDelay)
		{
			if (distanceBasedDelay >= 0f)
			{
				float distance = Vector3.Distance(fromPosition, tile.GameObject.WorldPosition);

				// Distance 15 with a delay of 0.1 gives (15 / 7.5) * 0.1 = 0.2 s. A negative delay
				// turns staggering off and returns 0.
				return (distance / 7.5f) * distanceBasedDelay;
			}
			else
			{
				return 0f;
			}
		}
	}
}
