/*
 * A Json.NET contract resolver that decides whether each member is serialized by comparing its
 * TargetStorageAttribute with the resolver's StorageType.
 */
using System.Reflection;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Game.Utils
{
    public class StorageContractResolver : DefaultContractResolver
    {
        public static readonly StorageContractResolver Instance = new StorageContractResolver();
        public TargetStorageType StorageType { get; set; } = TargetStorageType.Both;

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);

            // The check runs at serialization time and reads StorageType then, so changing it on
            // the shared Instance affects later serializations even after contracts are cached.
            // The attribute, including inherited ones, is looked up on every call.
            property.ShouldSerialize = instance => 
            {
                var attr = member.GetCustomAttribute<TargetStorageAttribute>(true);
                var storageType = attr?.StorageType ?? TargetStorageType.Both;
                
                // A member is written when either side is Both or both name the same type. For
                // example, a member without the attribute counts as Both and is always written,
                // while a member marked with a type other than the resolver's non-Both type is
                // skipped.
                return StorageType == TargetStorageType.Both || storageType == TargetStorageType.Both || StorageType == storageType;
            };
            return property;
        }
    }
}
