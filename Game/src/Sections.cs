/*
 * Section names for ads and screens. FakeVideoProvider grants tokens only for videoLottery and
 * videoRandomBooster, and ad calls put "enter_section_" in front of each section.
 */
namespace Game
{
    public static class Sections
    {
        public const string videoLottery = "IV_Lottery";
        public const string videoRandomBooster = "IV_RandomBooster";
        public const string videoLifeRefill = "IV_LifeRefill";
        public const string map = "Map";
        public const string inventory = "inventory";
        public const string onlineStore = "online_store";
    }
}
