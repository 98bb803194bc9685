/*
 * Supports the in-level tutorial flow through a handful of unrelated static helpers. A debug
 * overlay lists the current tutorial's steps and marks the active one. Startup code gathers
 * tutorial booters for the saved A/B test version and hands them to the tutorial manager. Lookup
 * tables turn a soft tutorial type into a speech-bubble text id, target tile tags, or a tracking
 * progress value. Booster helpers switch infinite use on or off and move an inventory count back
 * to a value the caller recorded earlier. Apart from the debug text field the class keeps no
 * state, and every method reads global singletons such as Root.Instance or
 * GameApplication.Instance.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Tracking;
using Game.Tutorials;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Text;
using Game.Boosters;
using Game.Inventories;
using Game.Items;
using UserInterface.Screens;
using UserInterface.Tutorials;
using UserInterface.Tutorials.ALT;
using Color32 = Ixtarex.Engine.Color32;

namespace UserInterface.Utils
{
    public static class UITutorialUtils
    {
        /// <summary>
        /// Debug toggle that shows or hides the tutorial progress readout. Both accessors forward
        /// to tutorialProgress.Value and keep no state of their own.
        /// </summary>
        [Debug("Tutorial")]
        public static bool ShowTutorialProgress
        {
            get { return tutorialProgress.Value; }
            set { tutorialProgress.Value = value; }
        }
        
        /// <summary>
        /// Pairs the status name "tutorialProgress" with UpdateTutorialProgress, which receives the
        /// textfield to fill. The field is created once by the static initializer, so every read or
        /// write of ShowTutorialProgress acts on this one instance.
        /// </summary>
        private static DebugStatusText tutorialProgress = new DebugStatusText("tutorialProgress", UpdateTutorialProgress);

        /// <summary>
        /// Fills the debug textfield with the current tutorial's ID and its step names, one per
        /// line, with the current step starred. It also styles the field with blue text, a black
        /// glow and a vertical offset.
        /// </summary>
        private static void UpdateTutorialProgress(Textfield textfield)
        {
            // Outside level play mode the method returns before touching the textfield, so its
            // text, colour, position and filters stay as they were.
            if (GameApplication.Instance.World.PlayMode != PlayMode.kLevel)
                return;
            // The null-conditional means a missing TutorialManager is handled like having no
            // current tutorial, which shows "[-]".
            ITutorial currentTutorial = Root.Instance.TutorialManager?.CurrentTutorial;
            if (currentTutorial != null)
            {
                // Each step becomes a line that starts with "\r\n", then '*' for the current step
                // or ' ' for any other, then a space and the name. With ID "T1", steps A and B,
                // and B current, the text becomes "[T1]" + "\r\n  A" + "\r\n* B".
                IEnumerable<string> stepLines = from step in currentTutorial.EnumerateStepNames() select string.Format("\r\n{0} {1}", (step == currentTutorial.CurrentStepName ? '*' : ' '), step);
                string stepsText = string.Join("", stepLines);
                textfield.Text = "[" + currentTutorial.ID + "]" + stepsText;
            }
            else
                textfield.Text = "[-]";
            // Moves the field down by its own height. Because this runs after the text is set, the
            // offset follows the height of the new text.
            textfield.Y = textfield.Height;
            textfield.TextColor32 = Color32.Blue;
            // The glow is added only when the field has no filters, so repeated updates do not
            // stack glows. Any filter already on the field also blocks the glow.
            if (textfield.Filters.Length != 0)
                return;
            textfield.Filters = new Filter[1]
            {
                new GlowFilter(Color32.Black, 6f, 6f, 2f, false)
            };
        }

        /// <summary>
        /// Builds the id from the enum member's name, so CrabTuto gives "ObjectTutorial_CrabTuto".
        /// Renaming an enum member changes the id.
        /// </summary>
        public static string GetIdBySoftTutorialType(SoftTutorialType tutorialType)
        {
            return "ObjectTutorial_" + tutorialType.ToString();
        }

        /// <summary>
        /// Builds the booter list that matches the saved A/B test version and asks the tutorial
        /// manager to start the next tutorial from it. Hard-tutorial booters go into the list ahead
        /// of soft ones.
        /// </summary>
        public static void InitAndTryStartTutorials()
        {
            List<Booter> booterList = new List<Booter>();
            // Versions A and B differ only in their hard tutorial list and share SoftTutorialList.
            // Version C takes both lists from the ALT set.
            switch (Root.Instance.TutorialManager.SaveData.ABVersion)
            {
                case TutorialABTestVersion.kVersionA:
                    booterList.AddRange(HardTutorialListA.Booters());
                    booterList.AddRange(SoftTutorialList.kBooters);
                    break;
                case TutorialABTestVersion.kVersionB:
                    booterList.AddRange(HardTutorialListB.Booters());
                    booterList.AddRange(SoftTutorialList.kBooters);
                    break;
                case TutorialABTestVersion.kVersionC:
                    booterList.AddRange(HardTutorialListALT.Booters());
                    booterList.AddRange(SoftTutorialListALT.kBooters);
                    break;
            }
            // If ABVersion matches none of the three cases, the list is still passed on, but
            // empty.
            Root.Instance.TutorialManager.TryToStartNextTutorial(booterList);
        }

        /// <summary>
        /// Returns a sprite placed at screenPosition with a circle of the given radius drawn around
        /// its own origin. The circle is therefore centred on screenPosition in the parent's
        /// coordinates.
        /// </summary>
        public static Sprite CreateHoleSprite(Vector2 screenPosition, float radius)
        {
            Sprite sprite = new Sprite()
            {
                X = screenPosition.X,
                Y = screenPosition.Y
            };
            // The fill is black with alpha 0, so the circle is drawn but fully transparent.
            sprite.Graphics.BeginFill(Color32.Black.WithA((byte) 0));
            sprite.Graphics.DrawCircle(0.0f, 0.0f, radius);
            return sprite;
        }
        
        /// <summary>
        /// Maps a soft tutorial type to its localization key. Most types ignore step and end in
        /// "_1". Sunflower, SleepyBeaver, Chestnut, ChameleonBox, MagicBook, FlowerBed and Lamp put
        /// step into the key instead.
        /// </summary>
        public static string GetSpeechBubbleTextId(SoftTutorialType tutorialType, int step = 0)
        {
            switch (tutorialType)
            {
                case SoftTutorialType.BeachBallTuto:
                    return "Tutorial.LDBeachball_1";
                case SoftTutorialType.CrabTuto:
                    return "Tutorial.LDCrab_1";
                case SoftTutorialType.BoxTuto:
                    return "Tutorial.LDBox_1";
                case SoftTutorialType.CameraTuto:
                    return "Tutorial.LDCamera_1";
                case SoftTutorialType.IceTuto:
                    return "Tutorial.LDIce_1";
                case SoftTutorialType.JellyTuto:
                    return "Tutorial.LDJelly_1";
                case SoftTutorialType.LockTuto:
                    return "Tutorial.LDLock_1";
                case SoftTutorialType.RussianDollTuto:
                    return "Tutorial.LDRussianDoll_1";
                case SoftTutorialType.WaterTuto:
                    return "Tutorial.LDWater_1";
                case SoftTutorialType.ShipTuto:
                    return "Tutorial.LDShip_1";
                case SoftTutorialType.PopcornTuto:
                    return "Tutorial.LDPopcorn_1";
                case SoftTutorialType.RubbleTuto:
                    return "Tutorial.LDRubble_1";
                case SoftTutorialType.ButterflyTuto:
                    return "Tutorial.Butterfly_1";
                case SoftTutorialType.ConveyorTuto:
                    return "Tutorial.ConveyorBelt_1";
                case SoftTutorialType.EmptyBubbleTuto:
                    return "Tutorial.EmptyBubble_1";
                case SoftTutorialType.StoneWallTuto:
                    return "Tutorial.StoneWall_1";
                case SoftTutorialType.PuffyFishTuto:
                    return "Tutorial.WaterLevelChange_1";
                case SoftTutorialType.ColoredBoxesTuto:
                    return "Tutorial.ColoredBox_1";
                case SoftTutorialType.ChestTuto:
                    return "Tutorial.Chest_1";
                case SoftTutorialType.MarkTuto:
                    return "Tutorial.MarkTuto_1";
                case SoftTutorialType.GiftBoxTuto:
                    return "Tutorial.GiftBox_Tuto_1";
                case SoftTutorialType.RopeTuto:
                    return "Tutorial.Rope_Tuto_1";
                case SoftTutorialType.GarlandLightsTuto:
                    return "Tutorial.GarlandLights_Tuto_1";
                case SoftTutorialType.PaintBucketTuto:
                    return "Tutorial.PaintBucket_Tuto_1";
                case SoftTutorialType.IceCreamMachineTuto:
                    return "Tutorial.IceCreamMachine_Tuto_1";
                case SoftTutorialType.BunnyHoleTuto:
                    return "Tutorial.BunnyHole_Tuto_1";
                case SoftTutorialType.LittleTurtleTuto:
                    return "Tutorial.LittleTurtle_Tuto_1";
                case SoftTutorialType.AmberTuto:
                    return "Tutorial.Amber_Tuto_1";
                case SoftTutorialType.BeachBallSmallTuto:
                    return "Tutorial.BeachBallSmall_Tuto_1";
                case SoftTutorialType.ColorMixerTuto:
                    return "Tutorial.ColorMixer_Tuto_1";
                case SoftTutorialType.RaspberryTuto:
                    return "Tutorial.Raspberry_Tuto_1";
                case SoftTutorialType.DoubleDiscoBallTuto:
                    return "Tutorial.DoubleDiscoBall_Tuto_1";
                case SoftTutorialType.SurpriseContainerTuto:
                    return "Tutorial.SurpriseContainer_Tuto_1";
                case SoftTutorialType.CompassTuto:
                    return "Tutorial.Compass_Tuto_1";
                case SoftTutorialType.SunflowerTuto:
                    // Example: SunflowerTuto with step 2 gives "Tutorial.Sunflower_Tuto_2". With
                    // the default step of 0 it gives "Tutorial.Sunflower_Tuto_0".
                    return $"Tutorial.Sunflower_Tuto_{step}";
                case SoftTutorialType.BrokenHeartsTuto:
                    return "Tutorial.BrokenHearts_Tuto_1";
                case SoftTutorialType.SleepyBeaverTuto:
                    return $"Tutorial.SleepyBeaver_Tuto_{step}";
                case SoftTutorialType.ColorContainerTuto:
                    return "Tutorial.ColorContainer_Tuto_1";
                case SoftTutorialType.PicnicBasketTuto:
                    return "Tutorial.PicnicBasket_Tuto_1";
                case SoftTutorialType.ChestnutTuto:
                    return $"Tutorial.Chestnut_Tuto_{step}";
                case SoftTutorialType.ChameleonBoxTuto:
                    return $"Tutorial.ChameleonBox_Tuto_{step}";
                case SoftTutorialType.MagicBookTuto:
                    return $"Tutorial.MagicBook_Tuto_{step}";
                case SoftTutorialType.FlowerBedTuto:
                    return $"Tutorial.FlowerBed_Tuto_{step}";
                case SoftTutorialType.SandCastleTuto:
                    return "Tutorial.SandCastle_Tuto_1";
                case SoftTutorialType.LampTuto:
                    return $"Tutorial.Lamp_Tuto_{step}";
                case SoftTutorialType.SpecialSpawnerTuto:
                    return "Tutorial.SpecialSpawner_Tuto_1";
            }
            // Types not listed, such as BombTuto, RocketTuto and DiscoBallTuto, get an empty
            // string rather than a key.
            return string.Empty;
        }

        /// <summary>
        /// Returns the tile tags linked to a soft tutorial type. A new array is built on each call,
        /// so a caller can change it without affecting later results.
        /// </summary>
        public static string[] GetTargetTileTags(SoftTutorialType tutorialType)
        {
            switch (tutorialType)
            {
                case SoftTutorialType.BeachBallTuto:
                    return new string[] {"GoalAreaItemBeachball", "BallGreen"};
                case SoftTutorialType.CrabTuto:
                    return new string[] {"BallGreen"};
                case SoftTutorialType.BoxTuto:
                    return new string[] {"Box"};
                case SoftTutorialType.CameraTuto:
                    return new string[] {"CameraTile"};
                case SoftTutorialType.IceTuto:
                    return new string[] {"Ice"};
                case SoftTutorialType.JellyTuto:
                    return new string[] {"Jelly"};
                case SoftTutorialType.LockTuto:
                    return new string[]
                    {
                        "KeyBlue", "KeyGreen", "KeyPurple", "KeyRed", "KeyYellow", "LockBlue", "LockGreen", "LockOrange",
                        "LockPurple", "LockRed", "LockYellow", "LockContainerBlue", "LockContainerGreen",
                        "LockContainerOrange", "LockContainerPurple", "LockContainerRed", "LockContainerYellow"
                    };
                case SoftTutorialType.RussianDollTuto:
                    return new string[] {"RussianDollBig", "RussianDollMed", "RussianDollSmall", "PowerupBomb"};
                case SoftTutorialType.ShipTuto:
                    return new string[] {"GoalAreaItemShipInBottle"};
                case SoftTutorialType.PopcornTuto:
                    return new string[]
                    {
                        "TimeBombBlue", "TimeBombGreen", "TimeBombOrange", "TimeBombPurple", "TimeBombRed",
                        "TimeBombYellow", "BallBlue"
                    };
                case SoftTutorialType.EmptyBubbleTuto:
                    return new string[] {"Bubble"};
                case SoftTutorialType.ChestTuto:
                    return new string[] {"GemChest"};
            }
            // Types with no case, including WaterTuto and RubbleTuto, return null, not an empty
            // array.
            return null;
        }

        /// <summary>
        /// Maps a soft tutorial type, and for some types a step, to the progress value used for
        /// tracking. Types with no case fall through to NONE.
        /// </summary>
        public static GameTrackingComponent.TutorialProgress GetTrackingTutorialProgressByType(SoftTutorialType tutorialType, int step = 0)
        {
            switch (tutorialType)
            {
                case SoftTutorialType.BeachBallTuto:
                    return GameTrackingComponent.TutorialProgress.BEACHBALL_TUTORIAL;
                case SoftTutorialType.CrabTuto:
                    return GameTrackingComponent.TutorialProgress.CRAB_TUTORIAL;
                case SoftTutorialType.BoxTuto:
                    return GameTrackingComponent.TutorialProgress.BOX_TUTORIAL;
                case SoftTutorialType.CameraTuto:
                    return GameTrackingComponent.TutorialProgress.CAMERA_TUTORIAL;
                case SoftTutorialType.IceTuto:
                    return GameTrackingComponent.TutorialProgress.ICE_TUTORIAL;
                case SoftTutorialType.JellyTuto:
                    return GameTrackingComponent.TutorialProgress.JELLY_TUTORIAL;
                case SoftTutorialType.LockTuto:
                    return GameTrackingComponent.TutorialProgress.LOCK_TUTORIAL;
                case SoftTutorialType.RussianDollTuto:
                    return GameTrackingComponent.TutorialProgress.RUSSIANDOLL_TUTORIAL;
                case SoftTutorialType.WaterTuto:
                    return GameTrackingComponent.TutorialProgress.WATER_TUTORIAL;
                case SoftTutorialType.ShipTuto:
                    return GameTrackingComponent.TutorialProgress.SHIP_TUTORIAL;
                case SoftTutorialType.PopcornTuto:
                    return GameTrackingComponent.TutorialProgress.POPCORN_TUTORIAL;
                case SoftTutorialType.RubbleTuto:
                    return GameTrackingComponent.TutorialProgress.RUBBLE_TUTORIAL;
                case SoftTutorialType.BombTuto:
                    return GameTrackingComponent.TutorialProgress.BOMB_TUTORIAL;
                case SoftTutorialType.RocketTuto:
                    return GameTrackingComponent.TutorialProgress.ROCKET_TUTORIAL;
                case SoftTutorialType.DiscoBallTuto:
                    return GameTrackingComponent.TutorialProgress.DISCOBALL_TUTORIAL;
                case SoftTutorialType.ButterflyTuto:
                    return GameTrackingComponent.TutorialProgress.BUTTERFLY_TUTORIAL;
                case SoftTutorialType.ConveyorTuto:
                    return GameTrackingComponent.TutorialProgress.CONVEYOR_BELT_TUTORIAL;
                case SoftTutorialType.EmptyBubbleTuto:
                    return GameTrackingComponent.TutorialProgress.EMPTY_BUBBLE_TUTORIAL;
                case SoftTutorialType.StoneWallTuto:
                    return GameTrackingComponent.TutorialProgress.STONE_WALL_TUTORIAL;
                case SoftTutorialType.PuffyFishTuto:
                    return GameTrackingComponent.TutorialProgress.kPuffyFishTutorialStart;
                case SoftTutorialType.ColoredBoxesTuto:
                    return GameTrackingComponent.TutorialProgress.COLOR_BOX_TUTORIAL;
                case SoftTutorialType.ChestTuto:
                    return GameTrackingComponent.TutorialProgress.kChestTutorialStart;
                case SoftTutorialType.MarkTuto:
                    return GameTrackingComponent.TutorialProgress.MARK_TUTORIAL;
                case SoftTutorialType.GiftBoxTuto:
                    return GameTrackingComponent.TutorialProgress.GIFTBOX_TUTORIAL;
                case SoftTutorialType.RopeTuto:
                    return GameTrackingComponent.TutorialProgress.ROPE_TUTORIAL_STEP_1;
                case SoftTutorialType.GarlandLightsTuto:
                    return GameTrackingComponent.TutorialProgress.GARLANDLIGHTS_TUTORIAL_STEP_1;
                case SoftTutorialType.PaintBucketTuto:
                    return GameTrackingComponent.TutorialProgress.PAINTBUCKET_TUTORIAL_STEP_1;
                case SoftTutorialType.IceCreamMachineTuto:
                    return GameTrackingComponent.TutorialProgress.ICE_CREAM_MACHINE_TUTORIAL_STEP_1;
                case SoftTutorialType.BunnyHoleTuto:
                    return GameTrackingComponent.TutorialProgress.BUNNY_HOLE_TUTORIAL_STEP_1;
                case SoftTutorialType.BeachBallSmallTuto:
                    return GameTrackingComponent.TutorialProgress.BEACHBALLSMALL_TUTORIAL;
                case SoftTutorialType.LittleTurtleTuto:
                    return GameTrackingComponent.TutorialProgress.LITTLE_TURTLE_TUTORIAL;
                case SoftTutorialType.AmberTuto:
                    return GameTrackingComponent.TutorialProgress.AMBER_TUTORIAL;
                case SoftTutorialType.ColorMixerTuto:
                    return GameTrackingComponent.TutorialProgress.COLOR_MIXER_TUTORIAL;
                case SoftTutorialType.RaspberryTuto:
                    return GameTrackingComponent.TutorialProgress.RASPBERRY_TUTORIAL;
                case SoftTutorialType.DoubleDiscoBallTuto:
                    return GameTrackingComponent.TutorialProgress.DOUBLE_DISCO_BALL_TUTORIAL;
                case SoftTutorialType.ColorContainerTuto:
                    return GameTrackingComponent.TutorialProgress.COLOR_CONTAINER_TUTORIAL;
                case SoftTutorialType.SunflowerTuto:
                    // For Sunflower, and in the same way for SleepyBeaver, ChameleonBox and Lamp:
                    // step 0 gives NONE and step 1 gives the first stage. Any other step,
                    // including 5 or -1, gives the second stage.
                    switch (step)
                    {
                        case 0:
                            return GameTrackingComponent.TutorialProgress.NONE;
                        case 1:
                            return GameTrackingComponent.TutorialProgress.SUNFLOWER_GROW_TUTORIAL;
                        default:
                            return GameTrackingComponent.TutorialProgress.SUNFLOWER_COLLECT_TUTORIAL;
                    }
                case SoftTutorialType.SleepyBeaverTuto:
                    switch (step)
                    {
                        case 0:
                            return GameTrackingComponent.TutorialProgress.NONE;
                        case 1:
                            return GameTrackingComponent.TutorialProgress.SLEEPY_BEAVER_JUMP_TUTORIAL;
                        default:
                            return GameTrackingComponent.TutorialProgress.SLEEPY_BEAVER_CUT_LOG_TUTORIAL;
                    }
                case SoftTutorialType.BrokenHeartsTuto:
                    return GameTrackingComponent.TutorialProgress.BROKEN_HEARTS_TUTORIAL;
                case SoftTutorialType.SurpriseContainerTuto:
                    return GameTrackingComponent.TutorialProgress.SURPRISE_CONTAINER_TUTORIAL;
                case SoftTutorialType.CompassTuto:
                    return GameTrackingComponent.TutorialProgress.COMPASS_TUTORIAL;
                case SoftTutorialType.PicnicBasketTuto:
                    return GameTrackingComponent.TutorialProgress.PICNIC_BASKET_TUTORIAL;
                case SoftTutorialType.MagicBookTuto:
                    // MagicBook always maps to the same value whatever the step, even though its
                    // speech-bubble key does vary with step.
                    return GameTrackingComponent.TutorialProgress.MAGIC_BOOK_HIT_TUTORIAL;
                case SoftTutorialType.ChestnutTuto:
                    // Chestnut maps only steps 1, 2 and 3. Any other step, including the default
                    // 0, reaches the break and returns NONE at the end.
                    switch (step)
                    {
                        case 1:
                            return GameTrackingComponent.TutorialProgress.CHESTNUT_OPEN_TUTORIAL;
                        case 2:
                            return GameTrackingComponent.TutorialProgress.CHESTNUT_COLLECT_TUTORIAL;
                        case 3:
                            return GameTrackingComponent.TutorialProgress.CHESTNUT_CLOSE_TUTORIAL;
                    }
                    break;
                case SoftTutorialType.FlowerBedTuto:
                    return GameTrackingComponent.TutorialProgress.FLOWER_BED_TUTORIAL;
                case SoftTutorialType.ChameleonBoxTuto:
                    switch (step)
                    {
                        case 0:
                            return GameTrackingComponent.TutorialProgress.NONE;
                        case 1:
                            return GameTrackingComponent.TutorialProgress.CHAMELEON_BOX_COLOR_TUTORIAL;
                        default:
                            return GameTrackingComponent.TutorialProgress.CHAMELEON_BOX_COLLECT_TUTORIAL;
                    }
                case SoftTutorialType.SandCastleTuto:
                    return GameTrackingComponent.TutorialProgress.SAND_CASTLE_TUTORIAL;
                case SoftTutorialType.LampTuto:
                    switch (step)
                    {
                        case 0:
                            return GameTrackingComponent.TutorialProgress.NONE;
                        case 1:
                            return GameTrackingComponent.TutorialProgress.LAMP_SWITCH_TUTORIAL;
                        default:
                            return GameTrackingComponent.TutorialProgress.LAMP_COLLECT_TUTORIAL;
                    }
                case SoftTutorialType.SpecialSpawnerTuto:
                    return GameTrackingComponent.TutorialProgress.SPECIAL_SPAWNER_TUTORIAL;
            }
            return GameTrackingComponent.TutorialProgress.NONE;
        }

        /// <summary>
        /// Sets IsInfiniteAllowed on the global component for one of the five booster types, and
        /// mirrors the flag on the button when one is given. Other booster types change no
        /// component, but the button is still updated.
        /// </summary>
        public static void SetBoosterInfinite(BoosterType boosterType, MovieClips.ButtonActivateBooster btnBooster,
            bool allowed)
        {
            switch (boosterType)
            {
                case BoosterType.BoosterHammer:
                    Root.GetGlobalComponent<Hammer>().IsInfiniteAllowed = allowed;
                    break;
                case BoosterType.BoosterSkillCharge:
                    Root.GetGlobalComponent<SkillChargeBooster>().IsInfiniteAllowed = allowed;
                    break;
                case BoosterType.BoosterRearrange:
                    Root.GetGlobalComponent<BoardRearrangeBooster>().IsInfiniteAllowed = allowed;
                    break;
                case BoosterType.BoosterRowClearer:
                    Root.GetGlobalComponent<RowClearerBooster>().IsInfiniteAllowed = allowed;
                    break;
                case BoosterType.BoosterColumnClearer:
                    Root.GetGlobalComponent<ColumnClearerBooster>().IsInfiniteAllowed = allowed;
                    break;
            }

            // A null button is skipped, so the method can be called without any button UI.
            if (btnBooster != null)
                btnBooster.IsInfinite = allowed;
        }

        /// <summary>
        /// Moves the inventory count of one booster type back to initialBoosterCount by removing or
        /// adding single items.
        /// </summary>
        public static void RestoreBooster(BoosterType boosterType, int initialBoosterCount)
        {
            Inventory inventory = Root.GetGlobalComponent<Inventory>();
            // The count is read under a key derived from the boosterType parameter.
            int currentBoosterCount = inventory.GetKeyValuePair(boosterType.ToString())
                .Value;
            // A single booster instance of the matching type is made and reused for every add or
            // remove call below.
            Booster booster = null;
            switch (boosterType)
            {
                case BoosterType.BoosterHammer:
                    booster = new BoosterHammer();
                    break;
                case BoosterType.BoosterSkillCharge:
                    booster = new BoosterSkillCharge();
                    break;
                case BoosterType.BoosterRearrange:
                    booster = new BoosterRearrange();
                    break;
                case BoosterType.BoosterRowClearer:
                    booster = new BoosterRowClearer();
                    break;
                case BoosterType.BoosterColumnClearer:
                    booster = new BoosterColumnClearer();
                    break;
            }
            // Example: initial 3 and current 5 removes an item twice. Initial 3 and current 1 adds
            // one item twice.
            if (currentBoosterCount > initialBoosterCount)
            {
                for (int index = 0; index < currentBoosterCount - initialBoosterCount; ++index)
                    inventory.RemoveItem(booster);
            }
            else
            {
                // This return is reached only when the two counts are equal, so the inventory is
                // left unchanged.
                if (initialBoosterCount <= currentBoosterCount)
                    return;
                for (int index = 0; index < initialBoosterCount - currentBoosterCount; ++index)
                    inventory.AddItem(booster, 1);
            }
        }
    }
}
