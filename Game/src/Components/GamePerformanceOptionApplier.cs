/*
 * Receives performance settings by name and writes each value to the matching target. Physics rate
 * settings go to the game definition, Box2D solver settings go to the global PhysicsBox2D
 * component, and the remaining values are kept here for other code to read. The component
 * registers itself with the application's PerformanceOptionSystem on create and unregisters on
 * destroy. ApplyPerformanceOption reports whether the setting name was recognized.
 */
using Ixtarex.Engine;
using Newtonsoft.Json;
using System;
using System.Globalization;

namespace Game.Components
{
    [Component("Components/Game performance option applier", false)]
    public class GamePerformanceOptionApplier : Component, IPerformanceOptionApplier
    {
        /// <summary>
        /// Setting names matched exactly, case included, by the switch below.
        /// </summary>
        private static class Constants
        {
            public const string kPhysicsFramerateParameter = "PhysicsFramerate";
            public const string kPhysicsMaxFramesPerUpdate = "PhysicsMaxFramesPerUpdate";
            public const string kPhysicsWorldScale = "PhysicsWorldScale";
            public const string kVelocityIteration = "VelocityIteration";
            public const string kPositionIteration = "PositionIteration";
            public const string kEnableBoardEdgeFadeParameter = "enableBoardEdgeFade";
            public const string kOptimizedComponentUpdateCooldown = "OptimizedComponentUpdateCooldown";
            public const string kVfxQualityParameter = "VfxQuality";
            public const string kPrepoolTileRoundParameter = "PrepoolTileRound";
            public const string kRenderScaleFactorParameter = "RenderScaleFactor";
            public const string kFoldableDevice = "Foldable";
        }
        /// <summary>
        /// Defaults stay in effect until a matching setting is applied.
        /// </summary>
        public bool EnableBoardEdgeFade { get; set; } = true;
        public int VfxQuality { get; set; } = 3;
        public int PrepoolTileRound { get; set; } = 0;
        /// <summary>
        /// Only ApplyPerformanceOption can change it, and it stays 0 until then.
        /// </summary>
        public int OptimizedComponentUpdateCooldown { get; private set; }
        public float RenderScaleFactor { get; set; } = 1.0f;

        protected override void OnCreate()
        {
            base.OnCreate();

            // Registration goes to the application system, so it survives beyond this world and
            // must be undone in OnDestroy.
            World.GetApplicationSystem<PerformanceOptionSystem>().AddApplier(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            World.GetApplicationSystem<PerformanceOptionSystem>().RemoveApplier(this);
        }

        public bool ApplyPerformanceOption(string setting, object value)
        {
            // Resolved on every call, even for settings that don't touch it.
            var def = GameApplication.Instance.GameDefinition.GetComponent<GameDefinitionComponent>();

            // Returns true for any known name, even when the value is ignored, and false only for
            // unknown names. Bad numeric values make Convert throw instead.
            switch (setting)
            {
                case Constants.kEnableBoardEdgeFadeParameter:
                    // A non-bool value, such as the string "false", leaves the flag unchanged.
                    if (value is bool param)
                    {
                        EnableBoardEdgeFade = param;
                    }
                    break;
                case Constants.kPhysicsFramerateParameter:
                    // Invariant culture parses "60" the same in every locale. A double such as 2.5
                    // rounds to even, giving 2.
                    def.PhysicsFramerate = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    break;
                case Constants.kPhysicsMaxFramesPerUpdate:
                    def.PhysicsMaxFramesPerUpdate = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    break;
                case Constants.kPhysicsWorldScale:
                    // Converts through double, so "0.5" or 0.5 both become 0.5f.
                    World.GetGlobalComponent<PhysicsBox2D>().PhysicsWorldScale = (float)Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    break;
                case Constants.kVelocityIteration:
                    World.GetGlobalComponent<PhysicsBox2D>().VelocityIterations = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    break;                
                case Constants.kPositionIteration:
                    World.GetGlobalComponent<PhysicsBox2D>().PositionIterations = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    break;
                case Constants.kOptimizedComponentUpdateCooldown:
                    OptimizedComponentUpdateCooldown = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    break;
                case Constants.kVfxQualityParameter:
                    VfxQuality = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    break;
                case Constants.kPrepoolTileRoundParameter:
                    PrepoolTileRound = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    break;
                case Constants.kFoldableDevice:
                    if (value is bool foldable)
                    {
                        // Only true is acted on; false does not reset the stored property.
                        if (foldable)
                        {
                            GameApplication.SetPropertyInt("UnfoldBlocker", "IsFoldable", 1);
                        }
                    }
                    break;
                case Constants.kRenderScaleFactorParameter:
                    // Parsed with invariant culture, so "0.75" reads as 0.75 even where the locale
                    // uses a comma decimal separator.
                    RenderScaleFactor = (float)Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    break;
                default:
                    return false;
            }
            return true;
        }
    }
}
