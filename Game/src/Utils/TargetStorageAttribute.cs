/*
 * Marks a field or property with a storage target kind, which defaults to TargetStorageType.Both
 * when no argument is given.
 */
using System;

namespace Game.Utils
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class TargetStorageAttribute : Attribute
    {
        public TargetStorageAttribute(TargetStorageType storageType = TargetStorageType.Both)
        {
            StorageType = storageType;
        }

        public TargetStorageType StorageType { get; private set; }
    }
}
