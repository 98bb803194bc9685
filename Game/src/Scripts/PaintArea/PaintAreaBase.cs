/*
 * Base component for a paint area: a region shaped by a collider, whose sprite color shows whether
 * it is inactive, in transition or activated. Health counts how many qualifying tiles must still
 * affect the area. AffectWith lowers it by one while the area is not activated and
 * CanBeActivatedWith allows the tile. The Health setter picks the new state, raises
 * OnPaintAreaActivated when health reaches 0 or below, and marks the area dirty; ApplyState then
 * writes the state's color to the sprite. World-space collider vertices serve the closest-point
 * query and Radius, which is the largest distance between any two vertices.
 */
using Game.Scripts.Events;
using Ixtarex.Engine;
using Ixtarex.Util;
using System.Collections.Generic;
using System.Linq;

namespace Game.Scripts.PaintArea
{
    public abstract class PaintAreaBase : Component
    {
        public enum PaintAreaState
        {
            Inactive,

            Activated,

            Transition
        }

        /// <summary>
        /// Set by the Health setter and cleared by ApplyState, which does nothing while it is
        /// false.
        /// </summary>
        protected bool isDirty;

        protected PaintAreaLogic paintAreaLogic;

        private SpriteComponent sprite;

        private int health;

        /// <summary>
        /// The sprite's color captured in OnCreate, restored whenever the state is Inactive.
        /// </summary>
        private Color32 inactiveColor;

        public Color32 TransitionColor
        {
            get;
            set;
        }

        public Color32 ActivatedColor
        {
            get;
            set;
        }

        public Collider2D Area
        {
            get;
            private set;
        }

        public PaintAreaState State
        {
            get;
            private set;
        }

        public int Health
        {
            get
            {
                return health;
            }
            set
            {
                // Assigning the current value does nothing, so it causes no event and no state
                // change.
                if (value != health)
                {
                    if (value > 0)
                    {
                        // Outside editor play mode, a drop to a positive value enters Transition;
                        // a rise, or any positive change in editor play mode, resets to Inactive.
                        // For example, 3 to 2 in normal play gives Transition, and 2 to 5 gives
                        // Inactive.
                        if (base.World.PlayMode != PlayMode.PlayInEditor && value <= health)
                        {
                            State = PaintAreaState.Transition;
                        }
                        else
                        {
                            State = PaintAreaState.Inactive;
                        }
                    }
                    else
                    {
                        // Listeners run before State and health are updated, so they still see the
                        // old values.
                        base.World.GetGlobalComponent<EventManager>()?.OnPaintAreaActivated?.Invoke(this);

                        State = PaintAreaState.Activated;
                    }

                    health = value;
                    isDirty = true;

                    // Outside editor play mode, the color change waits for a later ApplyState
                    // call, such as the one in OnStart.
                    if (base.World.PlayMode == PlayMode.PlayInEditor)
                    {
                        ApplyState();
                    }
                }
            }
        }

        public float Radius
        {
            get;
            private set;
        }

        protected override void OnCreate()
        {
            sprite = GetComponent<SpriteComponent>();
            inactiveColor = sprite.Color;
            Area = GetComponent<Collider2D>();
            // Radius is computed again in OnStart, so it reflects the world transform at start.
            Radius = CalculateBiggestDiagonal(Area);
            // Forcing lets a Health change made before creation reach the sprite even though
            // Created is not yet true.
            ApplyState(true);
        }

        public override void OnStart()
        {
            base.OnStart();
            Radius = CalculateBiggestDiagonal(Area);
            ApplyState();
        }

        public Vector3 GetClosestPointTo(Vector3 other)
        {
            List<Vector3> source = GetGlobalVerts(Area);
            // This gives the nearest collider vertex, not the nearest point along the shape's
            // edges.
            return source.MinBy((Vector3 globalVert) => Vector3.Distance(globalVert, other));
        }

        private float CalculateBiggestDiagonal(Collider2D collider)
        {
            List<Vector3> globalVerts = GetGlobalVerts(collider);
            // Stays 0 for a collider without vertices. The nested loops compare every pair, so a
            // unit square gives about 1.414.
            float maxDistance = 0f;
            if (globalVerts.Count > 0)
            {
                globalVerts.ForEach(delegate (Vector3 vert1)
                {
                    globalVerts.ForEach(delegate (Vector3 vert2)
                    {
                        float distance = Vector3.Distance(vert1, vert2);
                        if (distance > maxDistance)
                        {
                            maxDistance = distance;
                        }
                    });
                });
            }

            return maxDistance;
        }

        public List<Vector3> GetAreaGlobalVerts()
        {
            return GetGlobalVerts(Area);
        }

        private List<Vector3> GetGlobalVerts(Collider2D collider)
        {
            List<Vector3> list = new List<Vector3>();
            for (int i = 0; i < collider.GetShapeCount(); i++)
            {
                for (int j = 0; j < collider.GetShapeVertexCount(i); j++)
                {
                    // Each local 2D vertex gets z = 0 and is transformed by this object's world
                    // transform.
                    list.Add(base.GameObject.ObjectToWorld(new Vector3(collider.GetShapeVertex(i, j), 0f)));
                }
            }

            return list;
        }

        public void AffectWith(Tile tile)
        {
            if (State != PaintAreaState.Activated && CanBeActivatedWith(tile))
            {
                // Once health reaches 0 the state becomes Activated, and later tiles are ignored.
                Health--;
            }
        }

        public virtual bool CanBeActivatedWith(Tile tile)
        {
            return true;
        }

        public void SetLogicReference(PaintAreaLogic paintAreaLogic)
        {
            this.paintAreaLogic = paintAreaLogic;
        }

        public virtual void ApplyState(bool forceApply = false)
        {
            // Runs only when a Health change is pending and the component is either created or
            // forced.
            if (isDirty && (base.Created || forceApply))
            {
                isDirty = false;
                switch (State)
                {
                    case PaintAreaState.Inactive:
                        sprite.Color = inactiveColor;
                        break;
                    case PaintAreaState.Activated:
                        sprite.Color = ActivatedColor;
                        break;
                    case PaintAreaState.Transition:
                        sprite.Color = TransitionColor;
                        break;
                }
            }
        }
    }
}
