/*
 * A table-loader target that appends loaded elements to a list in load order, keeping duplicates.
 * Type resolution follows the same rules as the dictionary table. Rows without a type name use T,
 * and unresolved or abstract types give null.
 */
using static Ixtarex.Engine.Database;
using Ixtarex.Engine.TableLoader;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Game.Utils
{
    public class GenericTypedListTable<T> : TableBase, IEnumerable<T> where T : class 
    {
        public List<T> List { get; } = new List<T>();


        internal int TypeColumnIndex { get; set; } = UNSET_COLUMN_INDEX;

        /// <summary>
        /// -2 marks that the type column has not been looked up yet.
        /// </summary>
        private static readonly int UNSET_COLUMN_INDEX = -2;

        public GenericTypedListTable() : base(false)
        {
        }

        public override int GetElementTypeColumnIndex(Table table)
        {
            // The first table's lookup is cached and reused on every later call.
            if (TypeColumnIndex == UNSET_COLUMN_INDEX)
            {
                TypeColumnIndex = table.GetFieldIndex("__type__");
            }
            return TypeColumnIndex;
        }

        public override Type GetElementType(string typeName)
        {
            if (typeName == null)
            {
                return typeof(T);
            }

            var type = Type.GetType(typeName);
            if (type == null || type.IsAbstract)
            {
                return null;
            }

            return type;
        }

        public override void AddElement(object element)
        {
            // An element that is not a T is appended as null, because the as cast fails.
            var actualElement = element as T;
            List.Add(actualElement);
        }

        public override void Clear()
        {
            List.Clear();
        }

        public IEnumerator GetEnumerator()
        {
            return List.GetEnumerator();
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return List.GetEnumerator();
        }
    }
}
