/*
 * Names of cheat-menu groups as string constants. Every value spells its identifier exactly, for
 * example ABTest is "ABTest". Because they are const, the values are compiled into each calling
 * assembly, so changing one requires rebuilding its callers.
 */
namespace Game
{
    public static class CheatMenuGroup
    {
        public const string ABTest = "ABTest";
        public const string Debug = "Debug";
        public const string DailyReward = "DailyReward";
        public const string Diagnostics = "Diagnostics";
        public const string Economy = "Economy";
        public const string Events = "Events";
        public const string Inventory = "Inventory";
        public const string Level = "Level";
        public const string Map = "Map";
        public const string Narrative = "Narrative";
        public const string Tracking = "Tracking";
        public const string Social = "Social";
        public const string Online = "Online";
        public const string DLC = "DLC";
        public const string UI = "UI";
        public const string Tutorial = "Tutorial";
        public const string Quest = "Quest";
        public const string Characters = "Characters";
        public const string Popup = "Popup";
    }
}
