/*
 * Wraps a native scene-database node: UID and Name read native string pointers on each access and
 * pass them through MoreReflection.Intern, returning null for a zero pointer.
 */
using System;
using System.Collections.Generic;
using MonoTouch;

namespace Ixtarex.Engine
{
    public struct ColladaDatabaseNode
    {

        public IntPtr Node;
        IntPtr uid;
        IntPtr name; 
        public SceneNodeType Type;

        public string UID
        {
            get { return (uid == IntPtr.Zero) ? null : Util.MoreReflection.Intern(MoreMarshal.NativeStringToString(uid)); }
        }

        public string Name
        {
            get { return (name == IntPtr.Zero) ? null : Util.MoreReflection.Intern(MoreMarshal.NativeStringToString(name)); }
        }

        /// <summary>
        /// Each read calls ColladaDatabase.GetNodeChildren again with Node.
        /// </summary>
        public IEnumerable<ColladaDatabaseNode> Children
        {
            get { return ColladaDatabase.GetNodeChildren(Node); }
        }
    }
}
