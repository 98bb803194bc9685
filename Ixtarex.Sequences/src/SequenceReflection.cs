/*
 * A reflection helper that finds types by full name across all loaded assemblies, then their
 * scriptable methods and public events, and keeps per-type caches in a lazily created singleton. A
 * member counts as scriptable when it carries a visible Scriptable or Exposed attribute. Static
 * helpers scan every assembly to build sorted name lists of scriptable classes, members and enum
 * types. They also build a once-computed list of instantiable block types with their display
 * names. Method and event lookups rely on the TypeCache entry that GetType adds, and they call
 * GetType themselves when the entry is missing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using Ixtarex.Sequences.Blocks;
using Ixtarex.Util;

namespace Ixtarex.Sequences
{
    public class SequenceReflection
    {
        /// <summary>
        /// A per-type entry keyed by full type name, holding the Type plus per-name method and
        /// event results; the concurrent dictionaries let lookups from several threads add entries.
        /// </summary>
        public class TypeCache
        {
            public TypeCache(Type typeValue)
            {
                TypeValue = typeValue;
                methodsCache = new ConcurrentDictionary<string, MethodInfo>();
                eventsCache = new ConcurrentDictionary<string, EventInfo>();
            }

            public Type TypeValue { get; private set; }
            public ConcurrentDictionary<string, MethodInfo> methodsCache { get; private set; }
            public ConcurrentDictionary<string, EventInfo> eventsCache { get; private set; }
        }

        /// <summary>
        /// Created on first access through Instance and reused afterwards.
        /// </summary>
        private static SequenceReflection instance;
        // Save cache since it can be expensive to get all types
        private static List<SequenceBlockTypeInfo> blockTypes;
        /// <summary>
        /// ClearAllCaches does not reset the static block type list; GetBlockTypes builds it only
        /// once.
        /// </summary>
        private SequenceReflection()
        {
            typesCache = new ConcurrentDictionary<string, TypeCache>();
        }
        private ConcurrentDictionary<string, TypeCache> typesCache;

        /// <summary>
        /// Drops the type, method and event caches, but not the static block type list.
        /// </summary>
        public void ClearAllCaches()
        {
            typesCache.Clear();
        }

        /// <summary>
        /// Returns null for any name GetType has not yet resolved.
        /// </summary>
        public TypeCache GetTypeCache(string typeName)
        {
            TypeCache result = null;
            typesCache.TryGetValue(typeName, out result);
            return result;
        }

        /// <summary>
        /// Searches assemblies in AssemblyManager order and caches the first match. Misses are not
        /// cached, so an unknown name rescans every assembly on each call.
        /// </summary>
        public Type GetType(string typeName)
        {
            TypeCache typeCache = GetTypeCache(typeName);

            if (typeCache != null)
            {
                return typeCache.TypeValue;
            }

            // Else
            Type type = null;
            foreach (Assembly assembly in AssemblyManager.GetAllAssemblies())
            {
                type = assembly.GetType(typeName);

                if (type != null)
                {
                    typesCache.TryAdd(typeName, new TypeCache(type));
                    break;
                }
            }
            return type;
        }

        /// <summary>
        /// Looks up a public instance field or property, inherited ones included; returns null if
        /// either the type or the member is missing.
        /// </summary>
        public Type GetPropertyType(string typeName, string propName)
        {
            var type = GetType(typeName);
            if (type == null)
            {
                return null;
            }
            FieldOrPropertyInfo fieldOrProperty = type.GetFieldOrProperty(propName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
            if (fieldOrProperty == null)
            {
                return null;
            }
            return fieldOrProperty.FieldOrPropertyType;
        }

        /// <summary>
        /// Returns the first scriptable method in GetMethods order and caches it by name only, so
        /// overloads sharing a name resolve to the same MethodInfo. Unlike events, a miss is not
        /// cached.
        /// </summary>
        public MethodInfo GetMethod(string typeName, string methodName)
        {
            Type type = null;
            TypeCache typeCache = GetTypeCache(typeName);
            if (typeCache != null)
            {
                 type = typeCache.TypeValue;
                // Already tested
                MethodInfo methodInfoCache = null;
                if (typeCache.methodsCache.TryGetValue(methodName, out methodInfoCache))
                {
                    return methodInfoCache;
                }
            }
            else
            {
                type = GetType(typeName);
            }

            // Else
            if (type != null)
            {
                foreach (MethodInfo methodInfo in type.GetMethods())
                {
                    if (methodInfo.Name == methodName && IsScriptable(methodInfo))
                    {
                        // The entry exists here because GetType added it when it found the type.
                        typesCache[typeName].methodsCache.TryAdd(methodName, methodInfo);
                        return methodInfo;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Uses Type.GetEvent with public instance binding and does not check the scriptable
        /// attributes.
        /// </summary>
        public EventInfo GetEvent(string typeName, string eventName)
        {
            Type type = null;
            TypeCache typeCache = GetTypeCache(typeName);
            if (typeCache != null)
            {
                // Is in cache - already tested
                type = typeCache.TypeValue;
                EventInfo eventInfoCache = null;
                // TryGetValue also succeeds for a cached null, so a missing event is answered from
                // the cache after the first lookup.
                if (typeCache.eventsCache.TryGetValue(eventName, out eventInfoCache))
                {
                    return eventInfoCache;
                }
            }
            else
            {
                type = GetType(typeName);
            }

            // Else
            if (type != null)
            {
                EventInfo eventInfo = type.GetEvent(eventName, BindingFlags.Public | BindingFlags.Instance);
                // Cache the results, even if we haven't found the event
                typesCache[typeName].eventsCache.TryAdd(eventName, eventInfo);                
                return eventInfo;
            }

            return null;
        }

        /// <summary>
        /// An empty filter disables its check. A type qualifies when it is scriptable, its simple
        /// name contains mustContain, and it has a scriptable public instance method and event with
        /// the given names. The results are full names, sorted.
        /// </summary>
        public static IEnumerable<string> GetClassList(string mustContain = "", string hasMethod = "", string hasEvent = "")
        {
            var possibleTypes = new List<string>();
            foreach (Assembly assembly in AssemblyManager.GetAllAssemblies())
            {
                foreach (Type type in assembly.GetTypes())
                {
                    if (IsScriptableCached(type))
                    {
                        if (mustContain == "" || type.Name.Contains(mustContain))
                        {
                            // Check if the class has the method
                            bool hasValidMethod = true;
                            if (hasMethod != "")
                            {
                                hasValidMethod = false;
                                foreach (MemberInfo m in type.GetMethods(BindingFlags.Instance | BindingFlags.Public))
                                {
                                    if (m.Name == hasMethod && IsScriptableCached(m))
                                    {
                                        hasValidMethod = true;
                                        break;
                                    }
                                }
                            }
                            // Check if the class has the event
                            bool hasValidEvent = (hasEvent == "");
                            if (hasEvent != "")
                            {
                                hasValidEvent = false;
                                foreach (MemberInfo m in type.GetEvents(BindingFlags.Instance | BindingFlags.Public))
                                {
                                    if (m.Name == hasEvent && IsScriptableCached(m))
                                    {
                                        hasValidEvent = true;
                                        break;
                                    }
                                }
                            }

                            // Finally
                            if (hasValidMethod && hasValidEvent)
                            {
                                possibleTypes.Add(type.FullName);
                            }
                        }
                    }
                }
            }
            possibleTypes.Sort();
            return possibleTypes;
        }

        /// <summary>
        /// attributeType only selects which members to scan: MethodField scans public instance and
        /// static methods, EventField public instance events, and PropertyField public instance
        /// properties.
        /// </summary>
        public static IEnumerable<string> GetScriptableList(string inClass, Type attributeType, string mustContain = "")
        {
            var result = new List<string>();

            // Get the requested type (if defined)
            foreach (Assembly assembly in AssemblyManager.GetAllAssemblies())
            {
                foreach (Type type in assembly.GetTypes())
                {
                    if (inClass == "" || inClass == type.FullName)
                    {
                        MemberInfo[] members = null;
                        if (attributeType == typeof(MethodField))
                        {
                            members = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static);

                        }
                        else if (attributeType == typeof(EventField))
                        {
                            members = type.GetEvents(BindingFlags.Instance | BindingFlags.Public);

                        }
                        else if (attributeType == typeof(PropertyField))
                        {
                            members = (type.GetProperties(BindingFlags.Instance | BindingFlags.Public));

                        }

                        foreach (MemberInfo m in members)
                        {
                            bool methodScriptable = IsScriptableCached(m);
                            // Properties without the attribute still count when they have both a
                            // public getter and a public setter.
                            if (!methodScriptable && attributeType == typeof(PropertyField))
                            {
                                methodScriptable = (m as PropertyInfo).GetGetMethod() != null && (m as PropertyInfo).GetSetMethod() != null;
                            }

                            if (methodScriptable)
                            {
                                // The name filter is tested against the member name.
                                if (mustContain == "" || m.Name.Contains(mustContain))
                                {
                                    result.Add(m.Name);
                                }
                            }
                        }

                        // With a class given, the scan of this assembly stops after the matching
                        // type.
                        if (inClass != "")
                        {
                            // The class is defined so we don't need to search other classes
                            break;
                        }
                    }
                }
                // Assemblies stop once any name is found; a matching class with no qualifying
                // members lets later assemblies be searched.
                if (inClass != "" && result.Count > 0)
                {
                    // We found the good method
                    break;
                }
            }
            result.Sort();

            // Some methods can be overridden with the same name. Remove duplicates just in case
            string lastResult = "";
            // Walking back over the sorted list removes each name equal to its right neighbour,
            // e.g. [Add, Add, Get] becomes [Add, Get].
            for (int i = result.Count - 1; i >= 0; i--)
            {
                string currentResult = result.ElementAt(i);
                if (currentResult == lastResult)
                {
                    result.RemoveAt(i);
                }
                lastResult = currentResult;
            }
            return result;
        }

        /// <summary>
        /// Lists the full names of scriptable enum types from every assembly, sorted.
        /// </summary>
        public static IEnumerable<string> GetEnumTypesList()
        {
            var possibleTypes = new List<string>();

            // Fill the result with all the global class names
            foreach (Assembly assembly in AssemblyManager.GetAllAssemblies())
            {
                foreach (Type type in assembly.GetTypes())
                {
                    if (type.IsEnum && IsScriptableCached(type))
                    {
                        possibleTypes.Add(type.FullName);
                    }
                }
            }
            possibleTypes.Sort();
            return possibleTypes;
        }

        /// <summary>
        /// Returns value names in Enum.GetValues order, which follows the underlying values; a null
        /// or non-enum type gives an empty list.
        /// </summary>
        public static IEnumerable<string> GetEnumValuesList(Type enumType)
        {
            if (enumType == null || !enumType.IsEnum)
            {
                return new List<string>();
            }
            var enumarray = Enum.GetValues(enumType);
            var possibleEnumValues = new List<string>();
            foreach (var value in enumarray)
            {
               possibleEnumValues.Add((value).ToString());
            }
             
            return possibleEnumValues;
        }

        // If the scriptable attribute is either not visible or nonexistent, then we'll consider the member not scriptable
        private static bool IsScriptable(MemberInfo memberInfo)
        {
            // Reads attributes anew on each call, while the Cached variants below go through
            // GetCachedAttributes.
            return memberInfo.GetCustomAttributes<ScriptableAttribute>(true).Any(a => a.Visible) || memberInfo.GetCustomAttributes<ExposedAttribute>(true).Any(a => a.Visible);
        }

        private static bool IsScriptableCached(MemberInfo memberInfo)
        {
            return memberInfo.GetCachedAttributes<ScriptableAttribute>(true).Any(a => a.Visible) || memberInfo.GetCachedAttributes<ExposedAttribute>(true).Any(a => a.Visible);
        }

        private static bool IsScriptableCached(Type type)
        {
            return type.GetCachedAttributes<ScriptableAttribute>(true).Any(a => a.Visible) || type.GetCachedAttributes<ExposedAttribute>(true).Any(a => a.Visible);
        }

        /// <summary>
        /// Builds the list once from all factories, skipping generic definitions and types without
        /// a public parameterless constructor. The display name is the attribute's Name when set,
        /// otherwise the factory name.
        /// </summary>
        public static IEnumerable<SequenceBlockTypeInfo> GetBlockTypes()
        {
            if (blockTypes != null)
            {
                return blockTypes;
            }
            blockTypes = new List<SequenceBlockTypeInfo>();
            foreach (BlockFactory blockFactory in BlockFactory.AllFactories)
            {
                Type blockType = blockFactory.BlockType;
                // Never show blocks that don't have a public parameterless constructor
                if (blockType.GetConstructor(Type.EmptyTypes) == null || blockType.IsGenericTypeDefinition)
                {
                    continue;
                }
                var name = blockFactory.Name;
                var blockAttribute = blockType.GetCustomAttributes(typeof(SequenceBlockAttribute), true).FirstOrDefault() as SequenceBlockAttribute;
                if (blockAttribute != null && blockAttribute.Name != null)
                {
                    name = blockAttribute.Name;
                }
                blockTypes.Add(new SequenceBlockTypeInfo(name, blockType));
            }
            return blockTypes;
        }

        public static SequenceReflection Instance
        {
            get
            {
                instance = instance ?? new SequenceReflection();
                return instance;
            }
        }
    }
}
