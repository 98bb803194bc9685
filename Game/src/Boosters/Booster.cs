/*
 * Turns a resource name into a concrete booster inventory item, where each subclass only fixes its
 * BoosterType and Id is taken from that type's enum name. Parse accepts only strings that name a
 * defined BoosterType member and then switches to the matching subclass. The four tutorial types
 * build the same classes as their plain counterparts, so those items report the plain type and Id.
 * Equality compares Type alone, so two separate instances of one booster kind are equal.
 */
using System;
using System.Collections.Generic;
using Game.Items;

namespace Game.Boosters
{
    public abstract class Booster : InventoryItemBase
    {
        public abstract BoosterType Type { get; }

        public static Booster Parse(string resourceName)
        {
            // TryParse also accepts numeric text, so IsDefined is what rejects a number outside
            // the enum, such as "999", before the switch.
            if (Enum.TryParse(resourceName, out BoosterType boosterType)
                && Enum.IsDefined(typeof(BoosterType), boosterType))
            {
                switch (boosterType)
                {
                    case BoosterType.BoosterBomb:
                        return new BoosterBomb();
                    case BoosterType.BoosterRocket:
                        return new BoosterRocket();
                    case BoosterType.BoosterDiscoBall:
                        return new BoosterDiscoBall();
                    case BoosterType.BoosterHammer:
                        return new BoosterHammer();
                    case BoosterType.BoosterSkillCharge:
                        return new BoosterSkillCharge();
                    case BoosterType.BoosterRearrange:
                        return new BoosterRearrange();
                    case BoosterType.BoosterRowClearer:
                        return new BoosterRowClearer();
                    case BoosterType.BoosterColumnClearer:
                        return new BoosterColumnClearer();
                    // Tutorial variants are folded into the ordinary boosters: parsing
                    // "BoosterHammerTutorial" yields a BoosterHammer whose Id is "BoosterHammer".
                    case BoosterType.BoosterBombTutorial:
                        return new BoosterBomb();
                    case BoosterType.BoosterRocketTutorial:
                        return new BoosterRocket();
                    case BoosterType.BoosterDiscoBallTutorial:
                        return new BoosterDiscoBall();
                    case BoosterType.BoosterHammerTutorial:
                        return new BoosterHammer();
                    case BoosterType.BoosterRocketBomb:
                        return new BoosterRocketBomb();
                    case BoosterType.BoosterRocketDiscoBall:
                        return new BoosterRocketDiscoBall();
                    case BoosterType.BoosterBombDiscoBall:
                        return new BoosterBombDiscoBall();
                    case BoosterType.BoosterRocketBombDiscoBall:
                        return new BoosterRocketBombDiscoBall();
                }
                // Reached only for a defined BoosterType member that has no case in the switch
                // above.
                throw new NotSupportedException(string.Format("Unknown {0}: {1}!", nameof(BoosterType), boosterType));
            }
            // Unknown names and undefined numbers give null rather than an exception, so callers
            // must check the result.
            return null;
        }

        /// <summary>
        /// The inventory key is the enum name, e.g. "BoosterRocketBomb", which
        /// ExplosiveBoosterComponent.ItemId also builds from the type.
        /// </summary>
        public override string Id => Type.ToString();

        /// <summary>
        /// True only for the four combined rocket/bomb/disco-ball types; booster is dereferenced
        /// directly, so a null argument throws NullReferenceException.
        /// </summary>
        public static bool IsComboItem(Booster booster)
        {
            return booster.Type == BoosterType.BoosterRocketBomb ||
                booster.Type == BoosterType.BoosterRocketDiscoBall ||
                booster.Type == BoosterType.BoosterBombDiscoBall ||
                booster.Type == BoosterType.BoosterRocketBombDiscoBall;
        }

        /// <summary>
        /// Any Booster with the same Type is equal, whatever its concrete instance or other state.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Booster booster)
            {
                return Type == booster.Type;
            }
            return false;
        }

        public override int GetHashCode()
        {
            var hashCode = 1757215091;
            hashCode = hashCode * -1521134295 + base.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Id);
            hashCode = hashCode * -1521134295 + Type.GetHashCode();
            return hashCode;
        }
    }

    /// <summary>
    /// Each subclass only overrides Type; all inventory behaviour comes from InventoryItemBase and
    /// Booster.
    /// </summary>
    public class BoosterBomb : Booster
    {
        public override BoosterType Type => BoosterType.BoosterBomb;
    }

    public class BoosterRocket : Booster
    {
        public override BoosterType Type => BoosterType.BoosterRocket;
    }

    public class BoosterDiscoBall : Booster
    {
        public override BoosterType Type => BoosterType.BoosterDiscoBall;
    }

    public class BoosterHammer : Booster
    {
        public override BoosterType Type => BoosterType.BoosterHammer;
    }

    public class BoosterSkillCharge : Booster
    {
        public override BoosterType Type => BoosterType.BoosterSkillCharge;
    }

    public class BoosterRearrange : Booster
    {
        public override BoosterType Type => BoosterType.BoosterRearrange;
    }

    public class BoosterRowClearer : Booster
    {
        public override BoosterType Type => BoosterType.BoosterRowClearer;
    }

    public class BoosterColumnClearer : Booster
    {
        public override BoosterType Type => BoosterType.BoosterColumnClearer;
    }

    public class BoosterRocketBomb : Booster
    {
        public override BoosterType Type => BoosterType.BoosterRocketBomb;
    }

    public class BoosterRocketDiscoBall : Booster
    {
        public override BoosterType Type => BoosterType.BoosterRocketDiscoBall;
    }

    public class BoosterBombDiscoBall : Booster
    {
        public override BoosterType Type => BoosterType.BoosterBombDiscoBall;
    }

    public class BoosterRocketBombDiscoBall : Booster
    {
        public override BoosterType Type => BoosterType.BoosterRocketBombDiscoBall;
    }
}
