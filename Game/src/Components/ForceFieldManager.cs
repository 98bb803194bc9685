/*
 * Pushes rigid bodies with every ForceField they overlap and swaps in the fields' linear drag
 * while a body is inside. OnStart lowers the physics sleep time and hooks per-field enter and exit
 * handlers, but only when force fields are active at start. Enter and exit maintain a per-body
 * record of its original drag and current fields, and OnUpdate recomputes force and drag for each
 * tracked body. When a body leaves its last field, its force is zeroed, its drag restored and its
 * record dropped. OnStop restores the sleep time and unhooks the handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Scripts;
using Ixtarex.Engine;
using Ixtarex.Util;
using Ixtarex.Aspects;
using System.Runtime.CompilerServices;

namespace Game.Components
{
    [Component("Components/Force Field Manager")]
    public class ForceFieldManager : Component
    {
        /// <summary>
        /// Applied to PhysicsBox2D only when at least one force field is active at start.
        /// </summary>
        public float TimeToSleep { get; set; }

        private class ForceFieldEvents
        {
            public Action<RigidBody2D> OnBodyEntered { get; set; }

            public Action<RigidBody2D> OnBodyExited { get; set; }
        }

        private class BodyState
        {
            public float OriginalLinearDrag { get; set; }
            public HashSet<ForceField> InFields { get; } = new HashSet<ForceField>();
        }

        private readonly Dictionary<ForceField, ForceFieldEvents> gravityFieldEvents = new Dictionary<ForceField, ForceFieldEvents>();
        private readonly Dictionary<RigidBody2D, BodyState> bodyStates = new Dictionary<RigidBody2D, BodyState>();

        private PhysicsBox2D physicsBox2D;
        private float originalTimeToSleep;

        public override void OnStart()
        {
            physicsBox2D = World.GetGlobalComponent<PhysicsBox2D>();
            // Saved before any change so OnStop can put it back.
            originalTimeToSleep = physicsBox2D.TimeToSleep;

            var allGravityFields = World.EnumerateActiveComponents<ForceField>();
            if (allGravityFields.Any())
            {
                physicsBox2D.TimeToSleep = TimeToSleep;

                foreach (var gravityField in allGravityFields)
                {
                    // Each closure captures its own field; keeping the delegate instances lets
                    // OnStop remove exactly them, since a new lambda would not match.
                    var events = new ForceFieldEvents
                    {
                        OnBodyEntered = (body) => BodyEnteredField(body, gravityField),
                        OnBodyExited = (body) => BodyExitedField(body, gravityField),
                    };
                    gravityField.OnBodyEntered += events.OnBodyEntered;
                    gravityField.OnBodyExited += events.OnBodyExited;
                    gravityFieldEvents[gravityField] = events;
                }
            }
        }

        public override void OnStop()
        {
            physicsBox2D.TimeToSleep = originalTimeToSleep;

            foreach (var kvp in gravityFieldEvents)
            {
                var gravityField = kvp.Key;
                var events = kvp.Value;
                gravityField.OnBodyEntered -= events.OnBodyEntered;
                gravityField.OnBodyExited -= events.OnBodyExited;
            }
            gravityFieldEvents.Clear();
            bodyStates.Clear();
        }

        public override void OnUpdate()
        {
            foreach (var body in bodyStates.Keys)
            {
                UpdateBody(body);
            }
        }

        private void UpdateBody(RigidBody2D body)
        {
            if (bodyStates.TryGetValue(body, out var state) && state.InFields.Any())
            {
                // Each field adds its force scaled by the body's displacement ratio; a field that
                // disables world gravity also subtracts gravity to cancel it. E.g. force (0,5),
                // gravity (0,-10) and ratio 0.5 give 0.5 * (0,15) = (0,7.5).
                var force = state.InFields
                    .Select((field) => field.CalculateDisplacementRatio(body) * (field.DisablesWorldGravity ? field.Force - physicsBox2D.Gravity : field.Force));

                var summedForce = force.Sum();

                // A zero sum cannot be normalized, so the force is cleared directly.
                if (summedForce.IsZero)
                {
                    body.ContinuousForce = Vector2.Zero;
                }
                else
                {
                    // Direction comes from the sum, magnitude from the mean length: (3,0) and
                    // (0,4) sum to (3,4), normalized (0.6,0.8), times 3.5 gives (2.1,2.8).
                    body.ContinuousForce = summedForce.GetNormalized() * force.Average((f) => f.Length);
                }

                // Average over nullable floats skips nulls, so only fields that affect drag count:
                // drags 2 and null give 2. If no field affects drag the result is null and the
                // original drag is used.
                var averageLinearDrag = state.InFields
                    .Select((field) => field.AffectsLinearDrag ? (float?)field.LinearDrag : null)
                    .Average();

                body.LinearDrag = averageLinearDrag ?? state.OriginalLinearDrag;
            }
            else
            {
                // This branch runs after the last field is removed from the body's set, clearing
                // the field force and restoring the body's own drag.
                body.ContinuousForce = Vector2.Zero;
                body.LinearDrag = state.OriginalLinearDrag;
            }
        }

        private void BodyEnteredField(RigidBody2D body, ForceField gravityField)
        {
            if (!bodyStates.TryGetValue(body, out var state))
            {
                // The original drag is recorded only on first entry, so a field's drag is never
                // saved as the body's own when fields overlap.
                state = new BodyState
                {
                    OriginalLinearDrag = body.LinearDrag
                };
                bodyStates[body] = state;
            }

            // The set ignores a repeated enter for the same field.
            state.InFields.Add(gravityField);
            UpdateBody(body);
        }

        private void BodyExitedField(RigidBody2D body, ForceField gravityField)
        {
            if (bodyStates.TryGetValue(body, out var state))
            {
                state.InFields.Remove(gravityField);

                // Called before the record is removed so the else branch can still reset force and
                // drag from it.
                UpdateBody(body);

                if (state.InFields.None())
                {
                    bodyStates.Remove(body);
                }
            }
            else
            {
                // Body wasn't added
            }
        }
    }
}
