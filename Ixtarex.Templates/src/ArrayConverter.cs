/*
 * Converts one-dimensional arrays to and from template array nodes, with element i addressed by
 * the index name "i". Building from a template sizes the array from the source node's index-named
 * children. Element reads and writes parse the index name back to a position.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Ixtarex.Templates
{
    internal class ArrayConverter : DefaultConverter
    {
        public ArrayConverter()
            : base(typeof(Array))
        {
        }

        public override bool CanConvertToTemplate(object sourceInstance)
        {
            // sourceInstance must be non-null; rank-2 arrays such as int[,] are rejected.
            Type type = sourceInstance.GetType();
            return type.IsArray && type.GetArrayRank() == 1;
        }

        public override bool CanConvertFromTemplate(Type targetType, TNode sourceNode)
        {
            return targetType.IsArray && targetType.GetArrayRank() == 1 && sourceNode is TArray;
        }

        protected override object CreateInstance(Type type, TNode sourceNode, TemplateContext context)
        {
            var elementType = type.GetElementType();
            // The length is the number of index-named child nodes, so three such nodes give a
            // three-element array, and nodes with other name kinds don't count.
            var count = sourceNode.Nodes().Where(n => n.Name.Type == TNameType.Index).Count();
            return Array.CreateInstance(elementType, count);
        }

        protected override TNode CreateTemplateNode(object instance, TemplateContext context)
        {
            return new TArray();
        }

        protected override IEnumerable<TName> GetNodeNames(object instance)
        {
            var array = (Array)instance;
            return Enumerable.Range(0, array.GetLength(0)).Select(i => TName.IndexName(i.ToString()));
        }

        public override Type GetNodeTargetType(object instance, TName name)
        {
            return instance.GetType().GetElementType();
        }

        public override object GetNodeValue(object instance, TName name, TemplateContext context)
        {
            // Names are parsed with the invariant culture, so "2" reads element 2; a non-numeric
            // name or a position at or past the length throws.
            return ((Array)instance).GetValue(int.Parse(name.Name, CultureInfo.InvariantCulture));
        }

        public override void SetNodeValue(object instance, TName name, object value, TemplateContext context)
        {
            ((Array)instance).SetValue(value, int.Parse(name.Name, CultureInfo.InvariantCulture));
        }
    }
}
