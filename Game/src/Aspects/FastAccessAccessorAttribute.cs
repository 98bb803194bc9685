/*
 * Marker attribute with no members, placeable on fields and properties.
 */
using System;

namespace Game.Aspects
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class FastAccessAccessorAttribute : Attribute
    {
    }
}
