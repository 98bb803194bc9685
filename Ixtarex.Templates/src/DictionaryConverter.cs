/*
 * Converts generic dictionaries keyed by string or int to and from template object nodes. String
 * keys become property names and int keys become index names. Value reads and writes map a name
 * back to a key, parsing it for int-keyed maps. The type tests and value-type lookup are
 * reflection helpers wrapped in Cache.MemoizeConcurrent, and names that fit neither key kind fall
 * back to the base converter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixtarex.Util;

namespace Ixtarex.Templates
{
    internal class DictionaryConverter : DefaultConverter
    {
        public DictionaryConverter()
            : base(typeof(IDictionary))
        {
        }

        /// <summary>
        /// Takes the concrete type's own second generic argument, so Dictionary&lt;string, Foo&gt;
        /// gives Foo.
        /// </summary>
        private static Func<Type, Type> GetElementType = Cache.MemoizeConcurrent((Type t) =>
        {
            return t.GetGenericArguments()[1];
        });

        private static Func<Type, bool> IsStringDictionary = Cache.MemoizeConcurrent((Type t) =>
        {
            // Null gives false, and the type itself must be generic, so a non-generic class
            // deriving from Dictionary<string, X> is not matched even though it implements the
            // interface.
            return t != null && t.IsGenericType && t.GetInterfaces().Any(x =>
                x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IDictionary<,>) &&
                x.GetGenericArguments()[0] == typeof(string));
        });

        private static Func<Type, bool> IsIntDictionary = Cache.MemoizeConcurrent((Type t) =>
        {
            return t != null && t.IsGenericType && t.GetInterfaces().Any(x =>
                x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IDictionary<,>) &&
                x.GetGenericArguments()[0] == typeof(int));
        });



        public override bool CanConvertToTemplate(object sourceInstance)
        {
            // The null-conditional calls make a null instance yield false rather than throw.
            return IsStringDictionary(sourceInstance?.GetType()) || IsIntDictionary(sourceInstance?.GetType());
        }

        public override bool CanConvertFromTemplate(Type targetType, TNode sourceNode)
        {
            // Only the target type is tested here; the kind of sourceNode is not checked.
            return IsStringDictionary(targetType) || IsIntDictionary(targetType);
        }

        protected override object CreateInstance(Type type, TNode node, TemplateContext context)
        {
            // The target type needs a parameterless constructor, and the map starts empty.
            return Activator.CreateInstance(type);
        }

        protected override TNode CreateTemplateNode(object instance, TemplateContext context)
        {
            return new TObject();
        }

        protected override IEnumerable<TName> GetNodeNames(object instance)
        {
            var map = (IDictionary)instance;
            if (IsStringDictionary(instance.GetType()))
            {
                return map.Keys.Cast<string>().Select(k => TName.PropertyName(k.ToString()));
            }
            if (IsIntDictionary(instance.GetType()))
            {
                // An int key 5 yields the index name "5".
                return map.Keys.Cast<int>().Select(k => TName.IndexName(k.ToString()));
            }
            throw new NotSupportedException();
        }

        public override Type GetNodeTargetType(object instance, TName name)
        {
            return GetElementType(instance.GetType());
        }

        public override object GetNodeValue(object instance, TName name, TemplateContext context)
        {
            // For string-keyed maps, both property and index names use the name text itself as the
            // key.
            if (IsStringDictionary(instance.GetType()) && (name.Type == TNameType.Index || name.Type == TNameType.Property))
            {
                var map = (IDictionary)instance;
                return map[name.Name];
            }
            if (IsIntDictionary(instance.GetType()) && name.Type == TNameType.Index)
            {
                var map = (IDictionary)instance;
                int key;
                // Parsing uses NumberStyles.Integer with the invariant culture, so "-3" and " 7 "
                // parse, while "1,000" or "abc" raise a TemplateException.
                if (!int.TryParse(name.Name, NumberStyles.Integer, CultureInfo.InvariantCulture, out key))
                    throw new TemplateException("Can't parse dictionary key '" + name.Name + "' as 'int'");
                return map[key];
            }

            return base.GetNodeValue(instance, name, context);
        }

        public override void SetNodeValue(object instance, TName name, object value, TemplateContext context)
        {
            if (IsStringDictionary(instance.GetType()) && (name.Type == TNameType.Index || name.Type == TNameType.Property))
            {
                var map = (IDictionary)instance;
                // Assigning through the indexer adds a missing key or replaces the existing value.
                map[name.Name] = value;
            }
            else if (IsIntDictionary(instance.GetType()) && name.Type == TNameType.Index)
            {
                var map = (IDictionary)instance;
                int key;
                if (!int.TryParse(name.Name, NumberStyles.Integer, CultureInfo.InvariantCulture, out key))
                    throw new TemplateException("Can't parse dictionary key '" + name.Name + "' as 'int'");
                // Same parse rule as in GetNodeValue; the parsed int is the key that is added or
                // replaced.
                map[key] = value;
            }
            else
            {
                base.SetNodeValue(instance, name, value, context);
            }
        }
    }
}
