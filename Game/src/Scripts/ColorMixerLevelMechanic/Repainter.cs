/*
 * Repaints target balls with a chosen color by launching an animated flyer from this object to
 * each target tile and painting the tile when its flyer lands. Repaint blocks input, has
 * BallRepainter find and reserve the targets, and then starts one flyer per target. Each landing
 * recolors its tile, spawns a tinted impact effect and decrements the in-flight count. Input is
 * freed when that count reaches zero.
 */
using Game.Animation.FlyerAnimator;
using Game.Flyer;
using Game.Scripts.Events;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using System;
using static Game.Utils.BallColorUtils;

namespace Game.Scripts.ColorMixerLevelMechanic
{
    [Component("Scripts/LevelMechanics/ColorMixer/Repainter")]
    public class Repainter : Component
    {
        /// <summary>
        /// Number of flyers launched by the current Repaint that have not landed yet; it is reset
        /// to zero at the start and end of every repaint.
        /// </summary>
        private int currentRepaintsCount = 0;
        private BallRepainter ballRepainter = new BallRepainter();
        private InputBlocker inputBlocker = new InputBlocker { BlockerId = "ColorMixer.Repainter" };

        public BallColor BallColor { get => ballRepainter.BallColor; set => ballRepainter.BallColor = value; }
        public uint TargetBallCount { get => ballRepainter.TargetBallCount; set => ballRepainter.TargetBallCount = value; }
        public FlyerParameters FlyerParameters { get; set; }
        public string ImpactVfxTemplateName { get; set; }

        [Verb(DisplayName = "Repaint")]
        public void Repaint()
        {
            OnStartingRepaint();
            StartFlyers();
            if (1 > currentRepaintsCount)
            {
                OnFinishingRepaint();
            }
        }

        private void StartFlyers() => ballRepainter.TargetBalls.ForEach(StartFlyer);

        private void StartFlyer(Tile targetTile)
        {
            // The count is raised before the flyer starts, so it already includes this flyer when
            // its OnClipEnd runs.
            currentRepaintsCount++;
            // Each flyer copies the shared FlyerParameters and overrides the start and end
            // positions. FlyerModifier recolors the flyer object itself, and the lambda captures
            // targetTile so each landing paints its own tile.
            var controller = new FlyerAnimationController 
            { 
                Parameters = new FlyerParameters(FlyerParameters)
                {
                    StartWorldPosition = GameObject.WorldPosition,
                    EndWorldPosition = new FlyerPosition(targetTile.GameObject),
                    FlyerModifier = UpdateGameObjectBallColor,
                    OnClipEnd = () => OnRepaintFlyerEnd(targetTile)
                }
            };
            controller.StartFlyerFX(); 
        }

        private void OnRepaintFlyerEnd(Tile targetTile)
        {
            currentRepaintsCount--;
            RepaintTile(targetTile);
            // With three targets the count goes 3, 2, 1, 0, and only the last landing frees input;
            // with no targets this never runs, so Repaint frees input itself.
            if (1 > currentRepaintsCount)
            {                
                OnFinishingRepaint();
            }
        }

        private void RepaintTile(Tile tile)
        {
            // The impact effect gets the same modifier, so it is tinted with the current
            // BallColor.
            CreateImpactVfx(tile.GameObject.WorldPosition, UpdateGameObjectBallColor);
            ballRepainter.PaintTile(tile);
        }

        private void CreateImpactVfx(Vector3 worldPosition, Action<GameObject> modifier) => World.GetGlobalComponent<EventManager>().CreateVFX(ImpactVfxTemplateName, worldPosition, modifier);

        private void UpdateGameObjectBallColor(GameObject gameObject)
        {
            // A null object, or one with no MaterialBallColorHandler found by
            // GetComponentInChildren, is left untouched.
            var materialBallColorHandler = gameObject?.GetComponentInChildren<MaterialBallColorHandler>();
            if (materialBallColorHandler != null)
            {
                materialBallColorHandler.BallColor = BallColor;
            }
        }

        private void OnStartingRepaint()
        {
            currentRepaintsCount = 0;
            inputBlocker.BlockInput();

            // Targets must be found and reserved here, before StartFlyers reads TargetBalls.
            ballRepainter.FindBalls();
            ballRepainter.ReserveBalls();
        }

        private void OnFinishingRepaint()
        {
            currentRepaintsCount = 0;
            inputBlocker.FreeInput();
        }
    }
}
