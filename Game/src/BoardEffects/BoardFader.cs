/*
 * Dims the board with up to three linear fades: one for a background overlay, one for the set of
 * darkened tiles and one for level edge objects. OnUpdate advances each fade by World.DeltaTime.
 * The Darken and Restore methods only replace a transition object, mostly starting it from the
 * in-progress value so that a reversal mid-fade does not jump. OnUpdate pushes the current values
 * out each frame. When the background fade ends it raises BoardDarkened, or BoardDarkeningOver at
 * a target of 0, and a tile fade ending at 0 empties the darkened set.
 */
using System.Collections.Generic;
using System.Linq;
using Game.BoardEffects;
using Game.Components;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Utils;
using Game.Utils.Transitioning;
using Ixtarex.Engine;

namespace Game.BoardEffects
{
    public class BoardFader : Component
    {
        public GameObject BackgroundFade { get; set; }

        /// <summary>
        /// Base tint for tiles and level objects; only its alpha is replaced with the current fade
        /// value through WithA.
        /// </summary>
        public static readonly Ixtarex.Engine.Color kTileFadeColor = new Ixtarex.Engine.Color(0.0f, 0.16f, 0.45f, 1f);
        /// <summary>
        /// Last requested background level. RestoreBackground starts from it when no background
        /// fade is running, so after a finished darken to 0.8 the restore runs from 0.8 to 0.
        /// </summary>
        private float backgroundFadeTarget = 0f;
        /// <summary>
        /// Null while idle. OnUpdate sets it back to null once it finishes, so null means the
        /// background sits at its last target.
        /// </summary>
        private ITransitioning<float> backgroundFading = null;
        private ITransitioning<float> tileFading = null;
        private ITransitioning<float> levelEdgeFading = null;
        /// <summary>
        /// Last tile target; AddTileToCurrent uses it for tiles added while no tile fade runs.
        /// </summary>
        private float tileFadeTarget = 0.0f;
        /// <summary>
        /// Fixed peak for level object darkening; both level object fades run between 0 and this
        /// value.
        /// </summary>
        private float leveledgeFadeTarget = 0.7f;
        /// <summary>
        /// Tiles that receive the fade color on each update while a tile fade runs; as a set it
        /// makes repeated adds harmless.
        /// </summary>
        private readonly HashSet<Scripts.IDarkenable> darkenedTiles = new HashSet<Scripts.IDarkenable>();
        private const string kOpacityParameterName = "Opacity";
        private Level level = null; 
        private BoardEdgeFade boardEdgeFade = null;
        private LevelEdgeMeshGenerator lemg = null;
        private IMaterialParameter backgroundFadeOpacityParameter;

        protected override void OnCreate()
        {
            level = World.GetGlobalComponent<Scripts.Level>();
            // The overlay stays hidden until DarkenBackground turns it on.
            if (BackgroundFade != null)
            {
                BackgroundFade.Enabled = false;
            }
        }

        protected override void OnDestroy()
        {
            if (BackgroundFade != null)
            {
                BackgroundFade.Enabled = false;
            }
        }

        public override void OnStart()
        {
            // SingleOrDefault yields null when no running BoardEdgeFade exists and throws if there
            // are several.
            boardEdgeFade = World.EnumerateActiveComponents<BoardEdgeFade>(ComponentGroupOptions.OnlyRunning).SingleOrDefault();
            // Null when the overlay, its material component or the parameter is missing; OnUpdate
            // writes the background opacity through this parameter.
            backgroundFadeOpacityParameter = BackgroundFade?.GetComponent<MaterialComponent>()?.Material.GetParameter(kOpacityParameterName);
            lemg = World.GetGlobalComponent<LevelEdgeMeshGenerator>();
        }

        public override void OnStop()
        {
            boardEdgeFade = null;
            backgroundFadeOpacityParameter = null;
        }

        public void RemoveDestroyedTile(IDarkenable tile)
        {
            // Drops the tile without calling ResetDarkening, unlike ResetTile.
            darkenedTiles.Remove(tile);
        }

        public void ResetTile(IDarkenable tile)
        {
            // Only tracked tiles are restored, so resetting an untracked tile has no effect.
            if (darkenedTiles.Contains(tile))
            {
                tile.ResetDarkening();
                darkenedTiles.Remove(tile);
            }
        }

        public void AddTileToCurrent(IDarkenable tile)
        {
            if (!darkenedTiles.Contains(tile))
            {
                tile.DarkenTile();
                // A tile joining mid-fade takes the current alpha. With no fade running it takes
                // the last target, for example 0.6 after a finished darken to 0.6.
                tile.SetTileFadeColor(kTileFadeColor.WithA(tileFading?.Current ?? tileFadeTarget));
                darkenedTiles.Add(tile);
            }
        }

        public void DarkenBoard(float transitionTime, float backgroundFadeTarget, float tileFadeTarget)
        {
            DarkenBackground(transitionTime, backgroundFadeTarget);
            DarkenTiles(transitionTime, tileFadeTarget);
        }

        public void DarkenBackground(float transitionTime, float backgroundFadeTarget)
        {
            if(BackgroundFade != null)
            {
                // Starts from the in-progress value, otherwise from 0.
                float src = backgroundFading?.Current ?? 0f;

                backgroundFading = new LinearFloatTransitioning(src, backgroundFadeTarget, Time.FromSeconds(transitionTime));
                this.backgroundFadeTarget = backgroundFadeTarget;
                // The overlay is shown from the start of the fade; OnUpdate hides it again only
                // when a fade to 0 completes.
                BackgroundFade.Enabled = true;
            }
        }

        public void DarkenTiles(float transitionTime, float tileFadeTarget)
        {
            float src = tileFading?.Current ?? 0f;

            tileFading = new LinearFloatTransitioning(src, tileFadeTarget, Time.FromSeconds(transitionTime));
            this.tileFadeTarget = tileFadeTarget;
            // Every darkenable in the level is tinted and tracked, not only those added through
            // AddTileToCurrent.
            foreach (var tile in level.Darkenables)
            {
                tile.DarkenTile();
                darkenedTiles.Add(tile);
            }
        }

        public override void OnUpdate()
        {
            if (backgroundFading != null)
            {
                backgroundFading.Update(World.DeltaTime);

                // The material parameter and edge fade ratio are written through the render
                // context's Send instead of directly in this update.
                World.RenderContext.Send(() =>
                {
                    backgroundFadeOpacityParameter.SetValue(backgroundFading.Current);

                    if (boardEdgeFade != null)
                    {
                        boardEdgeFade.FadeRatio = backgroundFading.Current;
                    }
                });

                if (!backgroundFading.IsTransitioning)
                {
                    // A finished fade to exactly 0 counts as a restore: listeners get
                    // BoardDarkeningOver and the overlay is hidden, while any other target reports
                    // BoardDarkened.
                    if (backgroundFading.Target == 0f)
                    {
                        World.GetGlobalComponent<EventManager>().BoardDarkeningOver?.Invoke();
                        BackgroundFade.Enabled = false;
                    }
                    else
                    {
                        World.GetGlobalComponent<EventManager>().BoardDarkened?.Invoke();
                    }

                    this.backgroundFading = null;
                }
            }

            if (tileFading != null)
            {
                tileFading.Update(World.DeltaTime);
                foreach (var darkenedTile in darkenedTiles)
                {
                    darkenedTile.SetTileFadeColor(kTileFadeColor.WithA(tileFading.Current));
                }

                if (!tileFading.IsTransitioning)
                {
                    // Only a fade back to 0 releases the tiles; after a darkening they stay
                    // tracked for the next restore.
                    if (tileFading.Target == 0f)
                    {
                        darkenedTiles.Clear();
                    }

                    tileFading = null;
                }
            }

            if (levelEdgeFading != null)
            {
                levelEdgeFading.Update(World.DeltaTime);
                // Level objects get the same tint with their own alpha.
                lemg.SetLevelObjectsFadeColor(kTileFadeColor.WithA(levelEdgeFading.Current));
            }
        }

        public void RestoreBoard(float transitionLength)
        {
            RestoreBackground(transitionLength);
            RestoreTiles(transitionLength);
        }

        public void RestoreBackground(float transitionLength)
        {
            if (BackgroundFade != null)
            {
                // Restoring starts from the in-progress value, or from the last target when no
                // fade runs.
                float src = backgroundFading?.Current ?? backgroundFadeTarget;
                backgroundFadeTarget = 0f;

                backgroundFading = new LinearFloatTransitioning(src, backgroundFadeTarget, Time.FromSeconds(transitionLength));
            }
        }

        public void DarkenLevelObjects(float transitionLength)
        {
            lemg.EnableLevelobjectsDarkening();
            // Always starts from 0 and rises to leveledgeFadeTarget, whatever fade is in progress.
            levelEdgeFading = new LinearFloatTransitioning(0, leveledgeFadeTarget, Time.FromSeconds(transitionLength));
        }

        public void RestoreLevelObjects(float transitionLength)
        {
            // Runs from leveledgeFadeTarget down to 0, whatever the current level edge value is.
            levelEdgeFading = new LinearFloatTransitioning(leveledgeFadeTarget, 0, Time.FromSeconds(transitionLength));
        }

        public void RestoreTiles(float transitionLength)
        {
            // Starts from the in-progress value or the last target, as RestoreBackground does.
            // Tiles stay in the set until OnUpdate clears it when this fade to 0 ends.
            float src = tileFading?.Current ?? tileFadeTarget;
            tileFadeTarget = 0f;
            tileFading = new LinearFloatTransitioning(src, tileFadeTarget, Time.FromSeconds(transitionLength));
            // Only active, non-null tiles are darkened again here.
            foreach (var darkenedTile in darkenedTiles.Where(tile => tile?.Active ?? false))
            {
                darkenedTile.DarkenTile();
            }
        }
    }
}
