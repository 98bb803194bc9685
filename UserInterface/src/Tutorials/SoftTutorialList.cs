/*
 * Defines one list of tutorial entries, built a single time by the static field initializer when
 * the class is first used, and then read by callers elsewhere. Each entry stores an identifier, a
 * condition object and a delegate that takes a Booter and returns a new tutorial screen.
 * Identifiers come from PreLevelBoosterTutorial.GetIdByTutorialType, from
 * UITutorialUtils.GetIdBySoftTutorialType, or from a literal string. Condition objects are created
 * once, together with the list, and are then reused, while each call to a delegate builds a fresh
 * screen object. Most delegates ignore their Booter argument; only the three pre-level booster
 * entries read it.
 */
using System.Collections.Generic;
using Game.Tutorials;
using UserInterface.Utils;

namespace UserInterface.Tutorials
{
	/// <summary>
	/// Static registry of soft tutorials. Each entry pairs an identifier with a trigger condition
	/// and a factory for the tutorial screen. The class holds no state beyond the list below, so
	/// every caller shares the same entries.
	/// </summary>
	internal static class SoftTutorialList
	{
		/// <summary>
		/// Entries keep the order written here, because List preserves insertion order. The
		/// readonly modifier fixes only the field's reference to the list, so code in the same
		/// assembly can still add or remove entries at runtime. Most object entries share
		/// ObjectTutorial and differ only by SoftTutorialType and optional arguments such as
		/// getOnlyConnectedTags, noTap and forceTap. The rest use their own tutorial classes or the
		/// Delayed, TwoStep and MultipleStep variants, each given its SoftTutorialType. Where an
		/// identifier is a literal string, it is not derived from the entry's SoftTutorialType, so
		/// renaming one leaves the other unchanged.
		/// </summary>
		internal static readonly List<Booter> kBooters = new List<Booter>
		{
			new Booter
			{
				// The three pre-level booster entries take their identifier from
				// PreLevelBoosterTutorial rather than UITutorialUtils, so they follow that class's
				// naming. Their factories cast booter.Condition to TutorialLevelCondition and pass
				// it into the screen. If the Condition of one of these entries is ever changed to
				// another type, the cast throws InvalidCastException when the tutorial is built,
				// not when the list is created. The screen and the registry share that one
				// condition instance, so it must stay a TutorialLevelCondition for the same
				// SoftTutorialType as the identifier.
				TutorialID = PreLevelBoosterTutorial.GetIdByTutorialType(SoftTutorialType.BombTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.BombTuto),
				Constructor = (Booter booter) => new PreLevelBoosterTutorial((TutorialLevelCondition)booter.Condition)
			},
			new Booter
			{
				TutorialID = PreLevelBoosterTutorial.GetIdByTutorialType(SoftTutorialType.DiscoBallTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.DiscoBallTuto),
				Constructor = (Booter booter) => new PreLevelBoosterTutorial((TutorialLevelCondition)booter.Condition)
			},
			new Booter
			{
				TutorialID = PreLevelBoosterTutorial.GetIdByTutorialType(SoftTutorialType.RocketTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.RocketTuto),
				Constructor = (Booter booter) => new PreLevelBoosterTutorial((TutorialLevelCondition)booter.Condition)
			},
			new Booter
			{
				TutorialID = "CharacterProgressTutorial",
				Condition = new CharacterProgressTutorial.Condition(),
				Constructor = (Booter _) => new CharacterProgressTutorial()
			},
			new Booter
			{
				TutorialID = "BattlePassEventTutorial",
				Condition = new BattlePassEventTutorial.Condition(),
				Constructor = (Booter _) => new BattlePassEventTutorial()
			},
			new Booter
			{
				TutorialID = "HammerTutorial",
				Condition = new TutorialLevelCondition(SoftTutorialType.HammerTuto),
				Constructor = (Booter _) => new HammerTutorial()
			},
			new Booter
			{
				TutorialID = "SkillChargeTutorial",
				Condition = new TutorialLevelCondition(SoftTutorialType.SkillChargeTuto),
				Constructor = (Booter _) => new SkillChargeTutorial()
			},
			new Booter
			{
				TutorialID = "BoardRearrangeTutorial",
				Condition = new TutorialLevelCondition(SoftTutorialType.BoardRearrangeTuto),
				Constructor = (Booter _) => new BoardRearrangeTutorial()
			},
			new Booter
			{
				TutorialID = "RowClearerTutorial",
				Condition = new TutorialLevelCondition(SoftTutorialType.RowClearerTuto),
				Constructor = (Booter _) => new RowClearerTutorial()
			},
			new Booter
			{
				TutorialID = "ColumnClearerTutorial",
				Condition = new TutorialLevelCondition(SoftTutorialType.ColumnClearerTuto),
				Constructor = (Booter _) => new ColumnClearerBoosterTutorial()
			},
			new Booter
			{
				TutorialID = "PostProgressTutorial",
				Condition = new PostProgressTutorial.Condition(),
				Constructor = (Booter _) => new PostProgressTutorial()
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.BeachBallTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.BeachBallTuto),
				Constructor = (Booter _) => new ObjectTutorial(SoftTutorialType.BeachBallTuto)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.CrabTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.CrabTuto),
				Constructor = (Booter _) => new DelayedObjectTutorial(SoftTutorialType.CrabTuto, 1000f)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.BoxTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.BoxTuto),
				Constructor = (Booter _) => new ObjectTutorial(SoftTutorialType.BoxTuto)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.CameraTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.CameraTuto),
				Constructor = (Booter _) => new ObjectTutorial(SoftTutorialType.CameraTuto)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.IceTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.IceTuto),
				Constructor = (Booter _) => new ObjectTutorial(SoftTutorialType.IceTuto)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.JellyTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.JellyTuto),
				Constructor = (Booter _) => new ObjectTutorial(SoftTutorialType.JellyTuto)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.LockTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.LockTuto),
				Constructor = (Booter _) => new ObjectTutorial(SoftTutorialType.LockTuto)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.RussianDollTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.RussianDollTuto),
				Constructor = (Booter _) => new ObjectTutorial(SoftTutorialType.RussianDollTuto, getOnlyConnectedTags: false, noTap: false, 0.3f)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.WaterTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.WaterTuto),
				Constructor = (Booter _) => new ObjectTutorial(SoftTutorialType.WaterTuto)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.ShipTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.ShipTuto),
				Constructor = (Booter _) => new ObjectTutorial(SoftTutorialType.ShipTuto)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.PopcornTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.PopcornTuto),
				Constructor = (Booter _) => new ObjectTutorial(SoftTutorialType.PopcornTuto)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.RubbleTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.RubbleTuto),
				Constructor = (Booter _) => new ObjectTutorial(SoftTutorialType.RubbleTuto)
			},
			new Booter
			{
				TutorialID = "PhotoWallTutorial",
				Condition = new PhotoWallTutorial.Condition(),
				Constructor = (Booter _) => new PhotoWallTutorial()
			},
			new Booter
			{
				TutorialID = "CustomizationTutorial",
				Condition = new CustomizationTutorial.Condition(),
				Constructor = (Booter _) => new CustomizationTutorial()
			},
			new Booter
			{
				TutorialID = "CharacterSelectorTutorial",
				Condition = new CharacterSelectorTutorial.Condition(SoftTutorialType.CharacterSelectorTuto),
				Constructor = (Booter _) => new CharacterSelectorTutorial()
			},
			new Booter
			{
				TutorialID = "SkillTypeTutorial",
				Condition = new TutorialLevelCondition(SoftTutorialType.SkillTypeTuto),
				Constructor = (Booter _) => new SkillTypeTutorial(chargeSkillToMax: true)
			},
			new Booter
			{
				TutorialID = "QuestsTutorial",
				Condition = new QuestsTutorial.Condition(),
				Constructor = (Booter _) => new QuestsTutorial()
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.ButterflyTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.ButterflyTuto),
				Constructor = (Booter _) => new ObjectTutorial(SoftTutorialType.ButterflyTuto)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.ConveyorTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.ConveyorTuto),
				Constructor = (Booter _) => new ObjectTutorial(SoftTutorialType.ConveyorTuto, getOnlyConnectedTags: false, noTap: true)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.EmptyBubbleTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.EmptyBubbleTuto),
				Constructor = (Booter _) => new ObjectTutorial(SoftTutorialType.EmptyBubbleTuto, getOnlyConnectedTags: true)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.StoneWallTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.StoneWallTuto),
				Constructor = (Booter _) => new ObjectTutorial(SoftTutorialType.StoneWallTuto)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.PuffyFishTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.PuffyFishTuto),
				Constructor = (Booter _) => new ObjectTutorial(SoftTutorialType.PuffyFishTuto)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.ColoredBoxesTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.ColoredBoxesTuto),
				Constructor = (Booter _) => new ObjectTutorial(SoftTutorialType.ColoredBoxesTuto)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.ChestTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.ChestTuto),
				Constructor = (Booter _) => new ObjectTutorial(SoftTutorialType.ChestTuto)
			},
			new Booter
			{
				TutorialID = "MagneticFieldTutorial",
				Condition = new TutorialLevelCondition(SoftTutorialType.MagneticFieldTuto),
				Constructor = (Booter _) => new MagneticFieldTutorial()
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.BunnyTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.BunnyTuto),
				Constructor = (Booter _) => new BunnyTutorial()
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.ClamTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.ClamTuto),
				Constructor = (Booter _) => new ClamTutorial()
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.MarkTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.MarkTuto),
				Constructor = (Booter _) => new ObjectTutorial(SoftTutorialType.MarkTuto)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.ExtraMovesTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.ExtraMovesTuto),
				Constructor = (Booter _) => new ExtraMoveTutorial()
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.GiftBoxTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.GiftBoxTuto),
				Constructor = (Booter _) => new ObjectTutorial(SoftTutorialType.GiftBoxTuto)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.RopeTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.RopeTuto),
				Constructor = (Booter _) => new ObjectTutorial(SoftTutorialType.RopeTuto)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.GarlandLightsTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.GarlandLightsTuto),
				Constructor = (Booter _) => new ObjectTutorial(SoftTutorialType.GarlandLightsTuto)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.PaintBucketTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.PaintBucketTuto),
				Constructor = (Booter _) => new ObjectTutorial(SoftTutorialType.PaintBucketTuto)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.IceCreamMachineTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.IceCreamMachineTuto),
				Constructor = (Booter _) => new ObjectTutorial(SoftTutorialType.IceCreamMachineTuto)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.BunnyHoleTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.BunnyHoleTuto),
				Constructor = (Booter _) => new ObjectTutorial(SoftTutorialType.BunnyHoleTuto, getOnlyConnectedTags: false, noTap: true, 0f, forceTap: false)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.LittleTurtleTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.LittleTurtleTuto),
				Constructor = (Booter _) => new ObjectTutorial(SoftTutorialType.LittleTurtleTuto, getOnlyConnectedTags: false, noTap: true, 0f, forceTap: false)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.AmberTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.AmberTuto),
				Constructor = (Booter _) => new ObjectTutorial(SoftTutorialType.AmberTuto)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.BeachBallSmallTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.BeachBallSmallTuto),
				Constructor = (Booter _) => new ObjectTutorial(SoftTutorialType.BeachBallSmallTuto, getOnlyConnectedTags: false, noTap: true, 0f, forceTap: false)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.ColorMixerTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.ColorMixerTuto),
				Constructor = (Booter _) => new ObjectTutorial(SoftTutorialType.ColorMixerTuto)
			},
			new Booter
			{
				TutorialID = "LightningTutorial",
				Condition = new TutorialLevelCondition(SoftTutorialType.LightningTuto),
				Constructor = (Booter _) => new LightningTutorial()
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.RaspberryTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.RaspberryTuto),
				Constructor = (Booter _) => new ObjectTutorial(SoftTutorialType.RaspberryTuto)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.DoubleDiscoBallTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.DoubleDiscoBallTuto),
				Constructor = (Booter _) => new ObjectTutorial(SoftTutorialType.DoubleDiscoBallTuto)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.SurpriseContainerTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.SurpriseContainerTuto),
				Constructor = (Booter _) => new ObjectTutorial(SoftTutorialType.SurpriseContainerTuto)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.CompassTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.CompassTuto),
				Constructor = (Booter _) => new ObjectTutorial(SoftTutorialType.CompassTuto)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.SunflowerTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.SunflowerTuto),
				Constructor = (Booter _) => new TwoStepObjectTutorial(SoftTutorialType.SunflowerTuto, 1f)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.BrokenHeartsTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.BrokenHeartsTuto),
				Constructor = (Booter _) => new ObjectTutorial(SoftTutorialType.BrokenHeartsTuto)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.SleepyBeaverTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.SleepyBeaverTuto),
				Constructor = (Booter _) => new TwoStepObjectTutorial(SoftTutorialType.SleepyBeaverTuto, 2.5f)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.ColorContainerTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.ColorContainerTuto),
				Constructor = (Booter _) => new ObjectTutorial(SoftTutorialType.ColorContainerTuto)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.PicnicBasketTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.PicnicBasketTuto),
				Constructor = (Booter _) => new ObjectTutorial(SoftTutorialType.PicnicBasketTuto)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.ChestnutTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.ChestnutTuto),
				Constructor = (Booter _) => new MultipleStepObjectTutorial(SoftTutorialType.ChestnutTuto)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.ChameleonBoxTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.ChameleonBoxTuto),
				Constructor = (Booter _) => new MultipleStepObjectTutorial(SoftTutorialType.ChameleonBoxTuto)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.MagicBookTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.MagicBookTuto),
				Constructor = (Booter _) => new MultipleStepObjectTutorial(SoftTutorialType.MagicBookTuto)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.FlowerBedTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.FlowerBedTuto),
				Constructor = (Booter _) => new MultipleStepObjectTutorial(SoftTutorialType.FlowerBedTuto)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.SandCastleTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.SandCastleTuto),
				Constructor = (Booter _) => new MultipleStepObjectTutorial(SoftTutorialType.SandCastleTuto)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.LampTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.LampTuto),
				Constructor = (Booter _) => new MultipleStepObjectTutorial(SoftTutorialType.LampTuto)
			},
			new Booter
			{
				TutorialID = UITutorialUtils.GetIdBySoftTutorialType(SoftTutorialType.SpecialSpawnerTuto),
				Condition = new TutorialLevelCondition(SoftTutorialType.SpecialSpawnerTuto),
				Constructor = (Booter _) => new MultipleStepObjectTutorial(SoftTutorialType.SpecialSpawnerTuto)
			}
		};
	}
}
