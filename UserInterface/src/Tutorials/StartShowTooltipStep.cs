/*
 * Builds the visible part of a tooltip step. It places the speech bubble by the skill display of
 * the in-game HUD, then finds the tiles for Step. It highlights those tiles, limits taps to them,
 * cuts a hole sprite over the first one and shows the hand. Finally it darkens the character,
 * enables tapping and reports an open interaction to tracking. TutorialType and Step must be set
 * before Invoke, because the bubble text, the tile lookup and the tracked progress all come from
 * them. The caller reads Hole afterwards to hand it to the finishing step.
 */
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.Scripts;
using Game.Scripts.TapLogic;
using Game.Tracking;
using Game.Tracking.DataClasses;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Screens;
using UserInterface.Utils;

namespace UserInterface.Tutorials
{
    public class StartShowTooltipStep
    {
        public SoftTutorialType TutorialType { get; set; }
        /// <summary>
        /// Set only when Invoke finds at least one tile. If no tile is found, it keeps whatever
        /// value it had before.
        /// </summary>
        public Sprite Hole { get; private set; }
        public int Step { get; set; }
        /// <summary>
        /// Looked up from Root on every access rather than cached.
        /// </summary>
        private FreeBlastTapLogic TapLogic => Root.GetGlobalComponent<FreeBlastTapLogic>();
        private GameTrackingComponent Tracking => Root.GetGlobalComponent<GameTrackingComponent>();

        public void Invoke()
        {
            UpdateBubblePosition();
            HandleTiles();
            Tutorial.DarkenCharacter();

            // Turned on only after HandleTiles has set the allowed tiles, so taps are limited from
            // the moment tapping is enabled.
            TapLogic.Enabled = true;

            Track();
        }

        private void HandleTiles()
        {
            var stepTiles = StepTileFinder.FindTiles(Step);
            HighlightTiles(stepTiles);
            LimitTapToTiles(stepTiles);
            // The hole must exist before the hand is shown, because ShowTutorialHandOnMc receives
            // Hole.
            CreateHole(stepTiles);
            ShowTutorialHandOnMc(stepTiles);
        }

        private void UpdateBubblePosition()
        {
            string stepDescription = UITutorialUtils.GetSpeechBubbleTextId(TutorialType, Step);
            var speech = Tutorial.ShowTutorialSpeechBubble(
                stepDescription,
                null,
                VerticalAnchor.BOTTOM,
                Tutorial.CharacterPosition.Hidden,
                "idle");
            var ingameHud = Root.Instance.MenuStack.GetMenuByType(typeof(IngameHUD)) as IngameHUD;
            // Example: a bubble 120 tall gives an offset of 20. With the original skill display at
            // Y 500, the box Y is 500 - 60 = 440, and the bubble lands at 460.
            float bubbleYOffset = speech.Height / 6f;

            float descriptionBoxY = IngameHUD.UseOriginalSkillDisplay
                ? ingameHud.skillDisplayOriginal.Y - speech.Height / 2f
                : ingameHud.skillDisplay.Y;

            speech.Y = descriptionBoxY + bubbleYOffset;
        }

        private void HighlightTiles(IEnumerable<Tile> tiles)
        {
            var highlightableTiles = tiles.Where(IsHighlightable);
            Tutorial.HighlightTiles(highlightableTiles);
        }

        private bool IsHighlightable(Tile tile)
        {
            var affected = tile.GetComponent<TutorialAffectedTileComponent>();
            // Tiles without the component count as highlightable. Only a tile that carries it with
            // IsHighlightable false is left out.
            return affected?.IsHighlightable ?? true;
        }

        private void LimitTapToTiles(IEnumerable<Tile> tiles)
        {
            IEnumerable<Tile> tappableTiles = tiles.Where(IsTappable);
            // The new set replaces whatever limit TapLogic held before. Tiles without the
            // component stay tappable, as in IsTappable.
            TapLogic.LimitTapToTiles = new HashSet<Tile>(tappableTiles);
        }

        private bool IsTappable(Tile tile)
        {
            var affected = tile.GetComponent<TutorialAffectedTileComponent>();
            return affected?.IsTappable ?? true;
        }

        private void CreateHole(IEnumerable<Tile> tiles)
        {
            // Only the first tile gets a hole. With no tiles, nothing is created or added to Root.
            Tile tile = tiles.FirstOrDefault();

            if (tile != null)
            {
                Hole = CreateHole(tile.GameObject.WorldPosition);
                Root.Instance.AddChild(Hole);
            }
        }

        private Sprite CreateHole(Vector3 worldPosition)
        {
            Vector2 position = Root.Instance.WorldToLocal(worldPosition);
            var holeRadius = 75f;

            Sprite hole = UITutorialUtils.CreateHoleSprite(position, holeRadius);
            // The hole sprite itself takes no mouse events.
            hole.MouseEnabled = false;
            return hole;
        }

        private void ShowTutorialHandOnMc(IEnumerable<Tile> tiles)
        {
            IEnumerable<TutorialAffectedTileComponent> affectedTiles =
                tiles.Select(tile => tile.GetComponent<TutorialAffectedTileComponent>());

            IEnumerable<TutorialAffectedTileComponent> filteredAffectedTiles =
                affectedTiles.Where(TutorialAffectedTileComponent =>
                    TutorialAffectedTileComponent.IsHandTarget);

            // Prefers a random tile marked as a hand target and otherwise falls back to the first
            // tile. With no tiles at all, chosenTile is null and no hand is shown.
            Tile chosenTile = filteredAffectedTiles.Any()
                ? filteredAffectedTiles.RandomElement().GetComponent<Tile>()
                : tiles.FirstOrDefault();

            if (chosenTile != null)
            {
                Tutorial.ShowTutorialHandOnMc(Hole, 0, false, forceVisibleCover: false, true, chosenTile);
            }
        }

        private void Track()
        {
            var trackingArgs = new TutorialInteractionArgs
            {
                tutorialAction = GetTutorialAction(),
                tutorialProgress = GetTutorialProgress()
            };
            Tracking.TutorialInteraction(trackingArgs);
        }

        private GameTrackingComponent.TutorialAction GetTutorialAction() =>
            GameTrackingComponent.TutorialAction.TUTORIAL_ACTION_OPEN;

        private GameTrackingComponent.TutorialProgress GetTutorialProgress()
        {
            var tutorialProgress = UITutorialUtils.GetTrackingTutorialProgressByType(TutorialType, Step);
            return tutorialProgress;
        }
    }
}
