/*
 * Gives every board item a mesh object and a Tag string taken from a Tag component, falling back
 * to the component's name. Its IFastAccess members handle tokens for tag, MeshObj and Tag, and
 * pass other levels and keys on to Component.
 */
namespace Game.Scripts.BoardElements
{
    using System.Collections.Generic;
    using Game.Components;
    using Ixtarex.Engine;

    public class BoardElement : Ixtarex.Engine.Component, Ixtarex.Aspects.IFastAccess
    {
        /// <summary>
        /// Optional cached Tag component. When it is null, or its TagName is null, the Tag property
        /// searches again.
        /// </summary>
        protected Tag tag;

        /// <summary>
        /// The visual element of the item
        /// </summary>
        public GameObject MeshObj { get; set; }
        /// <summary>
        /// Resolution order: the cached field's TagName, then a Tag component found with
        /// GetComponent, then the component's Name. Example: with the field null and no Tag
        /// component, Tag returns Name.
        /// </summary>
        public string Tag
        {
            get
            {
                string tag = this.tag?.TagName;

                if (tag != null)
                {
                    return tag;
                }

                Tag component = this.GetComponent<Tag>();

                return component?.TagName ?? this.Name;
            }
        }
        /// <summary>
        /// Token 3 (Tag) is read-only, so writes to it are ignored. A nonzero level forwards to the
        /// base class with level - 1.
        /// </summary>
        void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0) { base.__n93c51a8a61f0a7dde6eca4fe(token, level - 1, value); return; }
            switch (token)
            {
                case 3:
                    break;
                case 1:
                    this.tag = (Game.Components.Tag)value;
                    break;
                case 2:
                    this.MeshObj = (Ixtarex.Engine.GameObject)value;
                    break;
                default:
                    throw new Ixtarex.Aspects.FastAccessException(token);
            }
        }

        /// <summary>
        /// Token 3 runs the full Tag resolution on each read.
        /// </summary>
        object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
        {
            object result;
            if (level != 0) { result = base.__n7e112281d370f3d69a0cd4d1(token, level - 1); return result; }
            switch (token)
            {
                case 1:
                    result = (object)this.tag;
                    return result;
                case 2:
                    result = (object)this.MeshObj;
                    return result;
                case 3:
                    result = (object)this.Tag;
                    return result;
                default:
                    throw new Ixtarex.Aspects.FastAccessException(token);
            }
        }

        /// <summary>
        /// Map lookup like Attachment.eqv. A miss goes to Component's lookup with level + 1. A hit
        /// ORs level &lt;&lt; 24 into the token, so "tag" at level 1 gives 1 | 16777216.
        /// </summary>
        protected static int err(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
        {
            lock (typeof(Game.Scripts.BoardElements.BoardElement))
                if (__FastAccessMap == null) __FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(3)
                {
                    [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Scripts.BoardElements.BoardElement", "tag")] = 1,
                    [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Scripts.BoardElements.BoardElement", "MeshObj")] = 2,
                    [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Scripts.BoardElements.BoardElement", "Tag")] = 3
                };
            int result;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out result)) result = Ixtarex.Engine.Component.__ne3d4c169e652bd281002979e(fastTokenKey, level + 1); else result |= (level << 24);
            return result;
        }

        private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;
    }
}
