/*
 * Marker attribute with no members that can only be placed on properties.
 */
using System;

namespace Ixtarex.VSS
{
    [AttributeUsage(AttributeTargets.Property)]
    public class AudioActionAttribute : Attribute
    {
    }
}
