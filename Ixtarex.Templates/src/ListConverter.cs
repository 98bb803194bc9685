/*
 * Converts concrete IList types to and from template array nodes, addressing items by index names
 * "0" to Count-1. After the base conversion, ConvertFromTemplate appends items from an @add
 * attribute node and from each node down its Base chain. Writes by index grow the list as needed,
 * padding gaps with the element type's default. Element types come from the list's IList<T>
 * interface and are stored per type in elementTypes.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixtarex.Util;

namespace Ixtarex.Templates
{
    internal class ListConverter : DefaultConverter
    {
        public ListConverter()
            : base(typeof(IList))
        {
        }

        public override bool CanConvertToTemplate(object sourceInstance)
        {
            return sourceInstance is IList;
        }

        public override bool CanConvertFromTemplate(Type targetType, TNode sourceNode)
        {
            // Interfaces are excluded because CreateInstance instantiates the target type
            // directly.
            return typeof(IList).IsAssignableFrom(targetType) && !targetType.IsInterface;
        }

        protected override object CreateInstance(Type type, TNode node, TemplateContext context)
        {
            return (IList)Activator.CreateInstance(type);
        }

        protected override TNode CreateTemplateNode(object instance, TemplateContext context)
        {
            return new TArray();
        }

        protected override IEnumerable<TName> GetNodeNames(object instance)
        {
            var list = (IList)instance;
            // Names match the current items, so a three-item list gives "0", "1" and "2".
            return Enumerable.Range(0, list.Count).Select(i => TName.IndexName(i.ToString()));
        }

        public override Type GetNodeTargetType(object instance, TName name)
        {
            return GetElementType(instance.GetType());
        }

        /// <summary>
        /// Attribute name that ApplyAddNodes looks up to find items to append.
        /// </summary>
        static readonly TName addName = TName.AttributeName("add");

        public override object ConvertFromTemplate(Type targetType, TNode sourceNode, TemplateContext context)
        {
            var list = (IList)base.ConvertFromTemplate(targetType, sourceNode, context);
            // @add items are appended only after the base conversion, so they follow the items it
            // produced.
            ApplyAddNodes(targetType, sourceNode, context, list);
            return list;
        }

        private void ApplyAddNodes(Type targetType, TNode sourceNode, TemplateContext context, IList list)
        {
            var addNode = sourceNode.Node(addName);

            if (addNode != null)
            {
                // Walks from the @add node through each Base, so for an @add of [a] whose base is
                // [b] the list gains a and then b.
                for (TNode node = addNode; node != null; node = node.Base)
                {
                    if (node is TArray)
                    {
                        // Each node is converted as a copy into a fresh list of targetType;
                        // calling base rather than this keeps @add handling from running on these
                        // copies.
                        var copy = node.Copy();
                        var tempList = (IList)base.ConvertFromTemplate(targetType, copy, context);
                        for (int i = 0; i < tempList.Count; ++i)
                        {
                            list.Add(tempList[i]);
                        }
                    }
                    else
                    {
                        // Any non-array node in the chain aborts the conversion, even after
                        // earlier arrays in the chain were already appended.
                        throw new TemplateException("Invalid @add node. Must be an array.");
                    }
                }
            }
        }

        public override object GetNodeValue(object instance, TName name, TemplateContext context)
        {
            var list = (IList)instance;
            return list[int.Parse(name.Name, CultureInfo.InvariantCulture)];
        }

        static ConcurrentDictionary<Type, Type> elementTypes = new ConcurrentDictionary<Type, Type>();

        public override void SetNodeValue(object instance, TName name, object value, TemplateContext context)
        {
            var list = (IList)instance;
            var index = int.Parse(name.Name, CultureInfo.InvariantCulture);
            // An index equal to Count appends, a smaller one replaces in place, and a larger one
            // pads first.
            if (index == list.Count)
            {
                list.Add(value);
            }
            else if (index < list.Count)
            {
                list[index] = value;
            }
            else
            {
                var elementType = GetElementType(instance.GetType());
                // Gaps get the default instance for value types and null otherwise: setting index
                // 5 on a List<int> of two items adds 0, 0, 0 and then the value.
                var defaultValue = elementType.IsValueType ? Activator.CreateInstance(elementType) : null;
                while (list.Count < index) list.Add(defaultValue);
                list.Add(value);
            }
        }

        private static Type GetResultingElementType(Type type)
        {
            Type elementType = null;

            // Uses the first IList<> among the type's interfaces; a non-generic list such as
            // ArrayList gives null.
            var genericInterface = type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>));
            if (genericInterface != null)
            {
                elementType = genericInterface.GetGenericArguments()[0];
            }

            return elementType;
        }

        private static Type GetElementType(Type type)
        {
            // Results are stored per list type in elementTypes, so repeated lookups skip the
            // interface scan.
            return elementTypes.GetOrAdd(type, GetResultingElementType);
        }
    }
}
