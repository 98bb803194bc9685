/*
 * Describes a flyer target in one of four ways: a UI element path, a screen ratio, a fixed world
 * position, or a game object plus offset. It resolves that target to a world-space Vector3 on
 * demand. Resolution happens in the implicit conversion, which caches the result in
 * lastKnownPosition. When the target can no longer be found, the conversion downgrades RefType to
 * Invalid, and later conversions return the cached value. Each typed constructor resolves once, so
 * a position exists from the start.
 */
using Game.Scripts.Events;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Flyer
{
    public class FlyerPosition
    {
        public enum ReferenceType { Invalid, UIElem, ScreenRatio, WorldPosition, GameObject }

        public ReferenceType RefType { get; set; }

        /// <summary>
        /// VisibleIf names the private predicates below as strings, so renaming those predicates
        /// breaks these links.
        /// </summary>
        [VisibleIf("IsUIElem")] public string UIElemPath { get; set; }
        [VisibleIf("IsScreenRatio")] public Vector2 ScreenRatio { get; set; }
        [VisibleIf("IsWorldPosition")] public Vector3 WorldPosition { get; set; }
        [VisibleIf("IsGameObject")] public GameObject GameObject { get; set; }
        [VisibleIf("IsGameObject")] public Vector3 DiffPosition { get; set; }

        /// <summary>
        /// Fallback result, returned when a target is gone or the UI lookup has not answered. It
        /// stays zero for the parameterless constructor.
        /// </summary>
        private Vector3 lastKnownPosition;

        public bool IsValid => RefType != ReferenceType.Invalid;
        private bool IsUIElem => RefType == ReferenceType.UIElem;
        private bool IsScreenRatio => RefType == ReferenceType.ScreenRatio;
        private bool IsWorldPosition => RefType == ReferenceType.WorldPosition;
        private bool IsGameObject => RefType == ReferenceType.GameObject;

        public FlyerPosition()
        {
            RefType = ReferenceType.Invalid;
        }

        public FlyerPosition(string uiElemPath)
        {
            RefType = ReferenceType.UIElem;
            UIElemPath = uiElemPath;
            lastKnownPosition = GetPosition();
        }

        public FlyerPosition(Vector2 screenRatio)
        {
            RefType = ReferenceType.ScreenRatio;
            ScreenRatio = screenRatio;
            lastKnownPosition = GetPosition();
        }

        public FlyerPosition(Vector3 worldPosition)
        {
            RefType = ReferenceType.WorldPosition;
            WorldPosition = worldPosition;
            lastKnownPosition = GetPosition();
        }

        public FlyerPosition(GameObject gameObject)
        {
            RefType = ReferenceType.GameObject;
            GameObject = gameObject;
            lastKnownPosition = GetPosition();
        }

        public FlyerPosition(GameObject gameObject, Vector3 diffPosition)
        {
            RefType = ReferenceType.GameObject;
            GameObject = gameObject;
            DiffPosition = diffPosition;
            lastKnownPosition = GetPosition();
        }

        public Vector3 GetPosition()
        {
            // Goes through the implicit conversion below, so calling this also refreshes
            // lastKnownPosition.
            return this;
        }

        public static implicit operator Vector3(FlyerPosition pos)
        {
            switch (pos.RefType)
            {
                case ReferenceType.UIElem:
                    // The lookup answers through a callback. With no handler attached nothing
                    // changes. If the callback has not run by the time Invoke returns, the
                    // previous lastKnownPosition is returned.
                    GameApplication.Instance.World.GetGlobalComponent<EventManager>().UI_GetPosition?.Invoke(pos.UIElemPath, result =>
                    {
                        if (result != null)
                        {
                            pos.lastKnownPosition = result.Value;
                        }
                        else
                        {
                            // A null answer means the element is gone; the type becomes Invalid
                            // and no further lookups are made.
                            pos.RefType = ReferenceType.Invalid;
                        }
                    });
                    break;
                case ReferenceType.ScreenRatio:
                    var worldLine = GameApplication.Instance.World.MainCamera.ScreenRatioToWorld(pos.ScreenRatio);
                    // Picks the point where the camera line through the screen ratio crosses Z =
                    // 0. For example, Start.Z 10 and End.Z -30 give a factor of 0.25, a quarter of
                    // the way from Start to End.
                    pos.lastKnownPosition = GameMath.Lerp(worldLine.Start, worldLine.End,
                        GameMathExtension.InvLerp(worldLine.Start.Z, worldLine.End.Z, 0f));
                    break;
                case ReferenceType.WorldPosition:
                    pos.lastKnownPosition = pos.WorldPosition;
                    break;
                case ReferenceType.GameObject:
                    if (!pos.GameObject.IsNullOrDisposed())
                    {
                        pos.lastKnownPosition = pos.GameObject.WorldPosition + pos.DiffPosition;
                    }
                    else
                    {
                        // A null or disposed object marks the position Invalid and keeps the last
                        // resolved position.
                        pos.RefType = ReferenceType.Invalid;
                    }
                    break;
            }
            // Invalid has no case, so it returns whatever was cached.
            return pos.lastKnownPosition;
        }
    }
}
