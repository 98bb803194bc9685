/*
 * Keeps a list of the rigid bodies inside the trigger collider on the same object and exposes a
 * configured force and a per-body displacement ratio for other code to read. On activation it
 * adopts and wakes the bodies already overlapping, then listens for trigger enter and exit.
 * Deactivation stops listening and empties the list, waking each body. A body that carries a Tile
 * also leaves the list when that tile is collected, discarded, shuffled or reset, and OnBodyExited
 * fires only for a body that was actually in the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Game.Utils;
using Game.Utils.Collider;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Scripts {
    [Component ("Scripts/Force Field", false)]
    public class ForceField : Component {
        public enum ForceMethodType : int { Vector, AngleMagnitude }
        public enum DisplacementCalculationMethodType : int { None, ApproximateOnTop }

        private const String kConfigCategory = "Config";
        private const String kForceCategory = "Force";
        private const String kEditorCategory = "Editor";

        /// <summary>
        /// Bodies currently treated as inside. Membership changes only through AddBody and
        /// RemoveBody, which keeps the tile event subscriptions paired with it.
        /// </summary>
        private readonly List<RigidBody2D> bodiesInside = new List<RigidBody2D>(); 
        /// <summary>
        /// Stays null when the object has no Collider2D, in which case no bodies are ever tracked.
        /// </summary>
        private Collider2D collider;
        private ForceMethodType forceMethod = ForceMethodType.AngleMagnitude;
        private Vector2 forceVector;
        private Angle forceAngle;
        private Single forceMagnitude;
        private DisplacementCalculationMethodType displacementCalculationMethod = DisplacementCalculationMethodType.None;
        private Color color = new Color(0.5f, 0.75f, 1.0f, 0.25f);

        public event Action <RigidBody2D> OnBodyEntered;
        public event Action <RigidBody2D> OnBodyExited;


        [Category (kConfigCategory)]
        public Boolean DisablesWorldGravity {
            get;
            set;
        } = true;

        [Category (kConfigCategory)]
        public Boolean AffectsLinearDrag {
            get;
            set;
        }

        [EnabledIf ("AffectsLinearDrag")]
        [Category (kConfigCategory)]
        public Single LinearDrag {
            get;
            set;
        }

        [Category (kConfigCategory)]
        public DisplacementCalculationMethodType DisplacementCalculationMethod {
            get => displacementCalculationMethod;
            set => NotifySet (ref displacementCalculationMethod, value, nameof (DisplacementCalculationMethod));
        }


        [Category (kForceCategory), ForceEnumList (ForceEnumListAttribute.ViewTypes.FlyVertFull)]
        public ForceMethodType ForceMethod {
            get => forceMethod;
            set => NotifySet (ref forceMethod, value, kForceCategory);
        }

        /// <summary>
        /// Lets the editor attributes below show either the vector field or the angle and magnitude
        /// fields.
        /// </summary>
        public Boolean ForceMethodIsVector => ForceMethod == ForceMethodType.Vector;


        [Category (kForceCategory), VisibleIf (nameof (ForceMethodIsVector))]
        public Vector2 ForceVector {
            get => forceVector;
            set => NotifySet (ref forceVector, value, kForceCategory);
        }


        [Category (kForceCategory), VisibleIfNot (nameof (ForceMethodIsVector))]
        public Angle ForceAngle {
            get => forceAngle;
            set => NotifySet (ref forceAngle, value, kForceCategory);
        }

        [Category (kForceCategory), VisibleIfNot (nameof (ForceMethodIsVector))]
        public Single ForceMagnitude {
            get => forceMagnitude;
            set => NotifySet (ref forceMagnitude, value, kForceCategory);
        }

        public Vector2 Force {
            get {
                switch (ForceMethod) {
                    case ForceMethodType.Vector:         return ForceVector;
                    // Rotates the unit X vector by ForceAngle about the Z axis, drops Z and scales
                    // the result. For example, an angle of 0 with magnitude 10 gives (10, 0).
                    case ForceMethodType.AngleMagnitude: return new Vector2 (Quaternion.FromAngleAxis (ForceAngle, Vector3.Back) * Vector3.Right) * ForceMagnitude;
                    default: throw new NotSupportedException ($"Unknown {nameof (ForceMethodType)}: {ForceMethod}");
                }
            }
        }

        [Category(kEditorCategory)]
        public Color Color
        {
            get => color;
            set => NotifySet(ref color, value, nameof (Color));
        }


        public override void OnActivate() {
            collider = GetComponent <Collider2D>();
            if (collider != null) {
                // Bodies that already overlap at activation raise no enter event, so they are
                // collected before the handlers are attached.
                AddAllBodiesInTrigger();
                collider.OnTriggerEnter2D += TriggerEnter;
                collider.OnTriggerExit2D += TriggerExit;
            }
        }


        public override void OnDeactivate() {
            if (collider != null) {
                collider.OnTriggerEnter2D -= TriggerEnter;
                collider.OnTriggerExit2D -= TriggerExit;
            }
            // Runs after the handlers are detached, so no trigger event can add a body while the
            // list is being emptied.
            RemoveAllBodiesInside();
        }


        /// <summary>
        /// With ApproximateOnTop the result runs from 0 to 1 as the body sinks below the box's top
        /// edge. With d as the body's Y minus the top, d = 3.75 gives 0, d = 0 gives 0.5, and d =
        /// -3.75 or lower gives 1.
        /// </summary>
        public Single CalculateDisplacementRatio (RigidBody2D body) {
            switch (DisplacementCalculationMethod) {
                case DisplacementCalculationMethodType.None:                return 1.0f;
                case DisplacementCalculationMethodType.ApproximateOnTop:
                    if (collider is BoxCollider2D boxCollider) {
                        // World Y of the box's top edge: the object's Y plus the collider offset
                        // plus half its height.
                        var top = boxCollider.GameObject.WorldPosition.Y + boxCollider.Offset.Y + (boxCollider.Size.Y * 0.5f);
                        return GameMathExtension.InvLerpClamped (3.75f, -3.75f, body.GameObject.WorldPosition.Y - top);
                    }
                    // Any collider that is not a box, including a missing one, yields 0 here.
                    return 0.0f;
                default: throw new NotSupportedException ($"Unknown {nameof (DisplacementCalculationMethodType)}: {DisplacementCalculationMethod}");
            }
        }


        private void AddAllBodiesInTrigger() {
            IEnumerable <RigidBody2D> bodiesInTrigger = collider.GetTriggerRigidbodies();
            bodiesInTrigger.ForEach (triggerBody => {
                // Wakes sleeping bodies so they respond to the field straight away.
                triggerBody.WakeUp();
                AddBody (triggerBody);
            });
        }


        private void RemoveAllBodiesInside() {
            // Re-reads the first entry on each pass because RemoveBody shrinks the list, which a
            // foreach over it could not allow.
            while (bodiesInside.Any()) {
                RigidBody2D rb = bodiesInside.First();
                rb.WakeUp();
                RemoveBody (rb);
            }
        }


        private void TriggerEnter (Collider2D otherCollider) {
            RigidBody2D otherBody = GetBodyOfCollider (otherCollider);
            // The Contains check stops a repeated enter for a body already tracked from adding it
            // twice.
            if (otherBody != null && !bodiesInside.Contains (otherBody)) AddBody (otherBody);
        }


        private void TriggerExit (Collider2D otherCollider) {
            RigidBody2D otherBody = GetBodyOfCollider (otherCollider);
            // Exits for bodies that are not tracked are ignored inside RemoveBody.
            if (otherBody != null) RemoveBody (otherBody);
        }

        
        /// <summary>
        /// Trigger colliders map to null so that overlapping trigger zones are not counted as
        /// bodies.
        /// </summary>
        private static RigidBody2D GetBodyOfCollider (Collider2D collider) => collider.IsTrigger ? null : collider.GetComponent<RigidBody2D> ();


        /// <summary>
        /// A Tile's collected, discarded, shuffled and reset events remove its body, since such a
        /// tile may leave the field without a trigger exit.
        /// </summary>
        private void AddBody (RigidBody2D body) {
            var tile = body.GetComponent<Tile>();
            if (tile != null) {
                tile.OnBeingCollected += RemoveTile;
                tile.OnBeingDiscarded += RemoveTile;
                tile.OnBeingShuffled += RemoveTile;
                tile.OnBeingReset += RemoveTile;
            }
            
            bodiesInside.Add (body);
            OnBodyEntered?.Invoke (body);
        }


        private void RemoveBody (RigidBody2D body) {
            // Only a body that was actually in the list has its handlers detached and the exit
            // event raised, so both happen once per stay.
            if (bodiesInside.Remove (body)) {
                var tile = body.GetComponent<Tile>();
                if (tile != null) {
                    tile.OnBeingCollected -= RemoveTile;
                    tile.OnBeingDiscarded -= RemoveTile;
                    tile.OnBeingShuffled -= RemoveTile;
                    tile.OnBeingReset -= RemoveTile;
                }
                OnBodyExited?.Invoke (body);
            }
        }


        /// <summary>
        /// Finds the tile's own rigid body and removes it.
        /// </summary>
        private void RemoveTile (Tile tile) {
            var body = tile.GetComponent<RigidBody2D>();
            if (body != null) {
                RemoveBody(body);
            }
        }
    }                             
}
