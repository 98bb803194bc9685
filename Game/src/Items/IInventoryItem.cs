/*
 * An inventory item: a reward that can be compared with other items and carries localized name,
 * short description and long description ids.
 */
using System;
using Game.Rewards;
using Ixtarex.Engine;

namespace Game.Items
{
    public interface IInventoryItem : IReward, IEquatable<IInventoryItem>
    {
        LocId NameLocId { get; }
        LocId ShortDescLocId { get; }
        LocId LongDescLocId { get; }
    }
}
