/*
 * Builds a fixed table of tutorial registrations, one Booter per tutorial, each pairing an
 * identifier string, a Condition object and a Constructor delegate that creates the tutorial when
 * invoked with that Booter. Identifiers come from PreLevelBoosterTutorial.GetIdByTutorialType,
 * from UITutorialUtils.GetIdBySoftTutorialType, or from string literals written in the entry. Most
 * conditions are TutorialLevelCondition keyed by a SoftTutorialType. Seven entries use a nested
 * Condition type of their own tutorial class instead. The Condition objects are created once, with
 * the list. Each Constructor call runs its own new expression and so produces a fresh tutorial
 * object.
 */
using System.Collections.Generic;
using Game.Tutorials;
using UserInterface.Utils;

namespace UserInterface.Tutorials.ALT
{
    /// <summary>
    /// Holds only the static table, so it is never instantiated. Being internal, the table can be
    /// reached only from code in the same assembly.
    /// </summary>
    internal static class SoftTutorialListALT
    {
        /// <summary>
        /// The field is filled by its initializer when the type is initialized. Every Condition
        /// here is therefore one shared instance, reused by every reader of the list. The readonly
        /// modifier only stops the field from being reassigned: the List itself can still be added
        /// to, removed from or reordered at runtime. Most Constructor lambdas ignore their
        /// argument. They pass fixed literal flags and numbers, which are forwarded unchanged to
        /// ObjectTutorial, DelayedObjectTutorial or TwoStepObjectTutorial. A literal TutorialID is
        /// just the string written, and it need not match the name of the class the entry
        /// constructs.
        /// </summary>
        internal static readonly List<Booter> kBooters = new List<Booter>
        {
            new Booter
            {
                // This entry and the next two share one shape. The ID comes from
                // PreLevelBoosterTutorial rather than UITutorialUtils. The Constructor casts
                // booter.Condition back to TutorialLevelCondition and hands that same shared
                // condition object to the new PreLevelBoosterTutorial. Condition and Constructor
                // must therefore stay in step. If Condition were changed to a type that is not a
                // TutorialLevelCondition, the cast would throw InvalidCastException when the
                // tutorial is constructed, not when the list is built. If the Constructor is
                // called with a different Booter, the tutorial receives that Booter's condition
                // instead.
                TutorialID = PreLevelBoosterTutorial.GetIdByTutorialType(SoftTutorialType.BombTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.BombTuto),
                Constructor = booter => new PreLevelBoosterTutorial((TutorialLevelCondition)booter.Condition)
            },
            new Booter
            {
                TutorialID = PreLevelBoosterTutorial.GetIdByTutorialType(SoftTutorialType.DiscoBallTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.DiscoBallTuto),
                Constructor = booter => new PreLevelBoosterTutorial((TutorialLevelCondition)booter.Condition)
            },
            new Booter
            {
                TutorialID = PreLevelBoosterTutorial.GetIdByTutorialType(SoftTutorialType.RocketTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.RocketTuto),
                Constructor = booter => new PreLevelBoosterTutorial((TutorialLevelCondition)booter.Condition)
            },
            new Booter
            {
                TutorialID = "CharacterProgressTutorial",
                Condition = new CharacterProgressTutorial.Condition(),
                Constructor = _ => new CharacterProgressTutorial()
            },
            new Booter
            {
                TutorialID = "BattlePassEventTutorial",
                Condition = new BattlePassEventTutorial.Condition(),
                Constructor = _ => new BattlePassEventTutorial()
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.MergeBombTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.MergeBombTuto),
                Constructor = _ => new MergeBombTutorialALT()
            },
            new Booter
            {
                TutorialID = "HammerTutorial",
                Condition = new TutorialLevelCondition(SoftTutorialType.HammerTuto),
                Constructor = _ => new HammerTutorialALT()
            },
            new Booter
            {
                TutorialID = "SkillChargeTutorial",
                Condition = new TutorialLevelCondition(SoftTutorialType.SkillChargeTuto),
                Constructor = _ => new SkillChargeTutorial()
            },
            new Booter
            {
                TutorialID = "BoardRearrangeTutorial",
                Condition = new TutorialLevelCondition(SoftTutorialType.BoardRearrangeTuto),
                Constructor = _ => new BoardRearrangeTutorial()
            },
            new Booter
            {
                TutorialID = "RowClearerTutorial",
                Condition = new TutorialLevelCondition(SoftTutorialType.RowClearerTuto),
                Constructor = _ => new RowClearerTutorial()
            },
            new Booter
            {
                TutorialID = "ColumnClearerTutorial",
                Condition = new TutorialLevelCondition(SoftTutorialType.ColumnClearerTuto),
                Constructor = _ => new ColumnClearerBoosterTutorial()
            },
            new Booter
            {
                TutorialID = "PostProgressTutorial",
                Condition = new PostProgressTutorial.Condition(),
                Constructor = _ => new PostProgressTutorial()
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.BeachBallTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.BeachBallTuto),
                Constructor = _ => new BeachBallTutorialALT()
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.CrabTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.CrabTuto),
                Constructor = _ => new DelayedObjectTutorial(SoftTutorialType.CrabTuto, 1500f, false, false)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.BoxTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.BoxTuto),
                Constructor = _ => new ObjectTutorial(SoftTutorialType.BoxTuto, true, false, 0f, true)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.CameraTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.CameraTuto),
                Constructor = _ => new ObjectTutorial(SoftTutorialType.CameraTuto, true, false, 0f, true)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.IceTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.IceTuto),
                Constructor = _ => new ObjectTutorial(SoftTutorialType.IceTuto, true, false, 0f, true)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.JellyTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.JellyTuto),
                Constructor = _ => new ObjectTutorial(SoftTutorialType.JellyTuto, true, false, 0f, true)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.LockTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.LockTuto),
                Constructor = _ => new ObjectTutorial(SoftTutorialType.LockTuto, true, false, 0f, true)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.RussianDollTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.RussianDollTuto),
                Constructor = _ => new ObjectTutorial(SoftTutorialType.RussianDollTuto, false, false, 0.3f, true)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.WaterTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.WaterTuto),
                Constructor = _ => new ObjectTutorial(SoftTutorialType.WaterTuto, false, false, 0f, true)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.ShipTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.ShipTuto),
                Constructor = _ => new ObjectTutorial(SoftTutorialType.ShipTuto, false, false, 0f, true)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.PopcornTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.PopcornTuto),
                Constructor = _ => new ObjectTutorial(SoftTutorialType.PopcornTuto, false, false, 0f, true)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.RubbleTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.RubbleTuto),
                Constructor = _ => new ObjectTutorial(SoftTutorialType.RubbleTuto, false, false, 0f, true)
            },
            new Booter
            {
                TutorialID = "PhotoWallTutorial",
                Condition = new PhotoWallTutorial.Condition(),
                Constructor = _ => new PhotoWallTutorial()
            },
            new Booter
            {
                TutorialID = "CustomizationTutorial",
                Condition = new CustomizationTutorial.Condition(),
                Constructor = _ => new CustomizationTutorial()
            },
            new Booter
            {
                TutorialID = "CharacterSelectorTutorial",
                Condition = new CharacterSelectorTutorial.Condition(SoftTutorialType.CharacterSelectorTuto),
                Constructor = _ => new CharacterSelectorTutorial()
            },
            new Booter
            {
                TutorialID = "SkillTypeTutorial",
                Condition = new TutorialLevelCondition(SoftTutorialType.SkillTypeTuto),
                Constructor = _ => new SkillTypeTutorial(false)
            },
            new Booter
            {
                TutorialID = "QuestsTutorial",
                Condition = new QuestsTutorial.Condition(),
                Constructor = _ => new QuestsTutorial()
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.ButterflyTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.ButterflyTuto),
                Constructor = _ => new ObjectTutorial(SoftTutorialType.ButterflyTuto, false, false, 0f, true)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.ConveyorTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.ConveyorTuto),
                Constructor = _ => new ObjectTutorial(SoftTutorialType.ConveyorTuto, false, true, 0f, true)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.EmptyBubbleTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.EmptyBubbleTuto),
                Constructor = _ => new ObjectTutorial(SoftTutorialType.EmptyBubbleTuto, true, false, 0f, true)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.StoneWallTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.StoneWallTuto),
                Constructor = _ => new ObjectTutorial(SoftTutorialType.StoneWallTuto, false, false, 0f, true)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.PuffyFishTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.PuffyFishTuto),
                Constructor = _ => new ObjectTutorial(SoftTutorialType.PuffyFishTuto, false, false, 0f, true)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.ColoredBoxesTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.ColoredBoxesTuto),
                Constructor = _ => new ObjectTutorial(SoftTutorialType.ColoredBoxesTuto, false, false, 0f, true)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.ChestTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.ChestTuto),
                Constructor = _ => new ObjectTutorial(SoftTutorialType.ChestTuto, false, false, 0f, true)
            },
            new Booter
            {
                TutorialID = "MagneticFieldTutorial",
                Condition = new TutorialLevelCondition(SoftTutorialType.MagneticFieldTuto),
                Constructor = _ => new MagneticFieldTutorial()
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.BunnyTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.BunnyTuto),
                Constructor = _ => new BunnyTutorial()
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.ClamTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.ClamTuto),
                Constructor = _ => new ClamTutorial()
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.MarkTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.MarkTuto),
                Constructor = _ => new ObjectTutorial(SoftTutorialType.MarkTuto, false, false, 0f, true)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.ExtraMovesTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.ExtraMovesTuto),
                Constructor = _ => new ExtraMoveTutorial()
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.GiftBoxTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.GiftBoxTuto),
                Constructor = _ => new ObjectTutorial(SoftTutorialType.GiftBoxTuto, false, false, 0f, true)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.RopeTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.RopeTuto),
                Constructor = _ => new ObjectTutorial(SoftTutorialType.RopeTuto, false, false, 0f, true)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.GarlandLightsTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.GarlandLightsTuto),
                Constructor = _ => new ObjectTutorial(SoftTutorialType.GarlandLightsTuto, false, false, 0f, true)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.PaintBucketTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.PaintBucketTuto),
                Constructor = _ => new ObjectTutorial(SoftTutorialType.PaintBucketTuto, false, false, 0f, true)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.IceCreamMachineTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.IceCreamMachineTuto),
                Constructor = _ => new ObjectTutorial(SoftTutorialType.IceCreamMachineTuto, false, false, 0f, true)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.BunnyHoleTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.BunnyHoleTuto),
                Constructor = _ => new ObjectTutorial(SoftTutorialType.BunnyHoleTuto, false, true, 0f, false)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.LittleTurtleTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.LittleTurtleTuto),
                Constructor = _ => new ObjectTutorial(SoftTutorialType.LittleTurtleTuto, false, true, 0f, false)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.AmberTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.AmberTuto),
                Constructor = _ => new ObjectTutorial(SoftTutorialType.AmberTuto, false, false, 0f, true)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.BeachBallSmallTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.BeachBallSmallTuto),
                Constructor = _ => new ObjectTutorial(SoftTutorialType.BeachBallSmallTuto, false, true, 0f, false)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.ColorMixerTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.ColorMixerTuto),
                Constructor = _ => new ObjectTutorial(SoftTutorialType.ColorMixerTuto, false, false, 0f, true)
            },
            new Booter
            {
                TutorialID = "LightningTutorial",
                Condition = new TutorialLevelCondition(SoftTutorialType.LightningTuto),
                Constructor = _ => new LightningTutorial()
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.RaspberryTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.RaspberryTuto),
                Constructor = _ => new ObjectTutorial(SoftTutorialType.RaspberryTuto, false, false, 0f, true)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.DoubleDiscoBallTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.DoubleDiscoBallTuto),
                Constructor = _ => new ObjectTutorial(SoftTutorialType.DoubleDiscoBallTuto, false, false, 0f, true)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.SurpriseContainerTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.SurpriseContainerTuto),
                Constructor = _ => new ObjectTutorial(SoftTutorialType.SurpriseContainerTuto, false, false, 0f, true)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.CompassTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.CompassTuto),
                Constructor = _ => new ObjectTutorial(SoftTutorialType.CompassTuto, false, false, 0f, true)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.SunflowerTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.SunflowerTuto),
                Constructor = _ => new TwoStepObjectTutorial(SoftTutorialType.SunflowerTuto, 1f)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.BrokenHeartsTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.BrokenHeartsTuto),
                Constructor = _ => new ObjectTutorial(SoftTutorialType.BrokenHeartsTuto, false, false, 0f, true)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.SleepyBeaverTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.SleepyBeaverTuto),
                Constructor = _ => new TwoStepObjectTutorial(SoftTutorialType.SleepyBeaverTuto, 2.5f)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.ColorContainerTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.ColorContainerTuto),
                Constructor = _ => new ObjectTutorial(SoftTutorialType.ColorContainerTuto, false, false, 0f, true)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.PicnicBasketTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.PicnicBasketTuto),
                Constructor = _ => new ObjectTutorial(SoftTutorialType.PicnicBasketTuto, false, false, 0f, true)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.ChestnutTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.ChestnutTuto),
                Constructor = _ => new MultipleStepObjectTutorial(SoftTutorialType.ChestnutTuto)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.ChameleonBoxTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.ChameleonBoxTuto),
                Constructor = _ => new MultipleStepObjectTutorial(SoftTutorialType.ChameleonBoxTuto)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.MagicBookTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.MagicBookTuto),
                Constructor = _ => new MultipleStepObjectTutorial(SoftTutorialType.MagicBookTuto)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.FlowerBedTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.FlowerBedTuto),
                Constructor = _ => new MultipleStepObjectTutorial(SoftTutorialType.FlowerBedTuto)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.SandCastleTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.SandCastleTuto),
                Constructor = _ => new MultipleStepObjectTutorial(SoftTutorialType.SandCastleTuto)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.LampTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.LampTuto),
                Constructor = _ => new MultipleStepObjectTutorial(SoftTutorialType.LampTuto)
            },
            new Booter
            {
                TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.SpecialSpawnerTuto),
                Condition = new TutorialLevelCondition(SoftTutorialType.SpecialSpawnerTuto),
                Constructor = _ => new MultipleStepObjectTutorial(SoftTutorialType.SpecialSpawnerTuto)
            }
        };
    }
}
