/*
 * Pairs a native scene node pointer with its UID, which is read as a managed string or null.
 */
using System;

namespace Ixtarex.Engine
{
    internal struct SceneNodeUID
    {
        public IntPtr SceneNode;
        IntPtr colladaUID;

        public string ColladaUID
        {
            get { return (colladaUID == IntPtr.Zero) ? null : MoreMarshal.NativeStringToString(colladaUID); }
        }
    }
}
