/*
 * Holds skill charge tuning loaded as data. Two string-keyed maps hold entries that pair a
 * ChargeSpeed name with a TargetScoreMultiplier. A third string-keyed map holds entries that pair
 * a PowerUp name with its integer score.
 */
using System.Collections.Generic;

namespace Game.DataTables
{
    public class SkillChargeData
    {
        public class ChargeSpeedMultiplierData
        {
            public string ChargeSpeed { get; set; }
            public float TargetScoreMultiplier { get; set; }
        }

        public class PowerupChargeScoreData
        {
            public string PowerUp { get; set; }
            public int PowerUpScore { get; set; }
        }

        public Dictionary<string, ChargeSpeedMultiplierData> PopBallsSkillChargeSpeeds { get; set; }
        public Dictionary<string, ChargeSpeedMultiplierData> PowerUpChargeSpeeds { get; set; }
        public Dictionary<string, PowerupChargeScoreData> SkillChargePowerUpScore { get; set; }
    }
}
