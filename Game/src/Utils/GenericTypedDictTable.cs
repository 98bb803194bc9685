/*
 * A table-loader target that stores loaded elements in a dictionary keyed by each element's Id.
 * The loader reads the type column index and resolves an element type per row, then passes each
 * built element to AddElement.
 */
using static Ixtarex.Engine.Database;
using Ixtarex.Engine.TableLoader;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Game.Utils
{
    public class GenericTypedDictTable<K, V> : TableBase, IEnumerable<V> where V : class, GenericElement<K>
    {
        public Dictionary<K, V> Dict { get; } = new Dictionary<K, V>();

        internal int TypeColumnIndex { get; set; } = UNSET_COLUMN_INDEX;

        /// <summary>
        /// -2 marks that the type column has not been looked up yet.
        /// </summary>
        private static readonly int UNSET_COLUMN_INDEX = -2;

        public GenericTypedDictTable() : base(true)
        {
        }

        public override int GetElementTypeColumnIndex(Table table)
        {
            // The first table's lookup is cached and reused on every later call, whichever table
            // is passed.
            if (TypeColumnIndex == UNSET_COLUMN_INDEX)
            {
                TypeColumnIndex = table.GetFieldIndex("__type__");
            }
            return TypeColumnIndex;
        }

        public override Type GetElementType(string typeName)
        {
            // Rows without a type name use V.
            if (typeName == null)
            {
                return typeof(V);
            }

            // Type.GetType resolves a plain name only in the calling assembly or mscorlib; other
            // types need an assembly-qualified name. Unresolved or abstract types give null.
            var type = Type.GetType(typeName);
            if (type == null || type.IsAbstract)
            {
                return null;
            }

            return type;
        }

        public override void AddElement(object element)
        {
            // An element that does not implement GenericElement<K> leaves typedElement null, so
            // reading Id throws.
            var typedElement = element as GenericElement<K>;
            V actualElement = element as V;

            // The indexer assignment lets a later element with the same Id replace the earlier
            // one.
            Dict[typedElement.Id] = actualElement;
        }

        public override void Clear()
        {
            Dict.Clear();
        }

        /// <summary>
        /// Both the untyped and the typed enumerator yield only the values.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return Dict.Values.GetEnumerator();
        }

        IEnumerator<V> IEnumerable<V>.GetEnumerator()
        {
            return Dict.Values.GetEnumerator();
        }
    }
}
