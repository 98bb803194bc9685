/*
 * Turns an arrow on a lightning tile through a list of directions. After each move ends, unless
 * the tile is in a magnetic area, the index advances and a coroutine animates the arrow to the new
 * angle while input is blocked. The explosion and move-ended handlers are subscribed only after
 * the level has started, on activation, or when a finished stage contains the tile. On explosion,
 * the arrow's angle sets the explosive's VFX rotation and the arrow is hidden.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System;
using Game.Components;
using Game.Scripts.Events;
using Game.Scripts.Destructible;
using Game.Scripts.Powerups;
using Game.Scripts.Stages;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using Time = Ixtarex.Engine.Time;
using Vector2 = Ixtarex.Engine.Vector2;
using Directions = Game.Utils.Direction;

namespace Game.Scripts.LightningMechanic
{
    public class Lightning : Component, IAnimationChanger
    {
        private const string configCategory = "EditorConfig";

        private GameLogic gameLogic;
        private InputHandler inputHandler;
        private Coroutine rotationCoroutine;
        private Explosive explosive;
        private Tile tile;
        private ObjectDisabler objectDisabler;
        private InputBlockScope inputBlock;

        [Category(configCategory)]
        public bool ClockWiseRotation { get; set; } = true;
        
        [Category(configCategory)]
        public List<Directions> UsedDirections { get; set; } = new List<Directions>
        {
            Directions.UpRight, Directions.Right, Directions.DownRight, Directions.DownLeft, Directions.Left, Directions.UpLeft
        };
        
        /// <summary>
        /// Index into UsedDirections; ChangeCurrentDirectionIndex wraps it at both ends.
        /// </summary>
        [Category(configCategory)]
        public int CurrentDirectionIndex { get; set; }
        
        /// <summary>
        /// Milliseconds per 10 degrees of turn, as used by CalculateRotationTime.
        /// </summary>
        [Category(configCategory)]
        public float RotationTimeMS { get; set; } = 50;

        public GameObject CloudObject { get; set; }
        public GameObject ArrowObject { get; set; }
        
        /// <summary>
        /// Degrees per direction step and a constant offset, combined in GetCurrentZRotation.
        /// </summary>
        public float DegreeRotation { get; set; } = 60;
        public float OffsetRotation { get; set; } = 30;
        
        public string InsideClamClipName { get; set; } = "clamcloudfit_activated";
        
        /// <summary>
        /// Set by OnLevelStarted; until then OnActivate does not subscribe the handlers.
        /// </summary>
        private bool levelStarted = false;

        protected override void OnCreate()
        {
            // Dereferences ArrowObject, so it must already be assigned when the component is
            // created.
            UpdateArrowRotation();
        }

        public override void OnStart()
        {
            EventManager eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnStageTransitionFinished += OnStageTransitionFinished;
            EventManager levelEventManager = World.GetGlobalComponent<EventManager>();
            levelEventManager.OnLevelStarted += OnLevelStarted;
            // The components cached here are used by the handlers, which is why OnActivate and
            // OnDeactivate check Started first.
            tile = GetComponent<Tile>();
            inputHandler = World.GetGlobalComponent<InputHandler>();
            explosive = GetComponent<Explosive>();
            gameLogic = World.GetGlobalComponent<GameLogic>();
            objectDisabler = GetComponent<ObjectDisabler>();
        }

        public override void OnActivate()
        {
            if (Started && levelStarted)
            {
                explosive.OnBeforeExploded -= OnExploded;
                // Removing before adding keeps a single subscription, since
                // OnStageTransitionFinished subscribes the same handlers.
                explosive.OnBeforeExploded += OnExploded;
                gameLogic.OnMoveEnded -= OnMoveEnded;
                gameLogic.OnMoveEnded += OnMoveEnded;
            }
        }

        public override void OnDeactivate()
        {
            if (Started)
            {
                explosive.OnBeforeExploded -= OnExploded;
                gameLogic.OnMoveEnded -= OnMoveEnded;
            }
        }

        public override void OnStop()
        {
            EventManager eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnStageTransitionFinished -= OnStageTransitionFinished;
            EventManager levelEventManager = World.GetGlobalComponent<EventManager>();
            levelEventManager.OnLevelStarted -= OnLevelStarted;
            if (explosive != null)
            {
                explosive.OnBeforeExploded -= OnExploded;
            }
            // Cancelling the rotation and disposing the input block keeps input from staying
            // blocked if the component stops mid-rotation.
            rotationCoroutine?.Cancel(false);
            gameLogic.OnMoveEnded -= OnMoveEnded;
            inputBlock?.Dispose();
        }

        void OnLevelStarted()
        {
            levelStarted = true;
        }

        private void OnStageTransitionFinished(Stage obj)
        {
            // Only a lightning whose world position lies on the finished stage subscribes.
            if (obj.IsPointOnStage(GameObject.WorldPosition.ToVector2()))
            {
                if (Enabled)
                {
                    explosive.OnBeforeExploded -= OnExploded;
                    explosive.OnBeforeExploded += OnExploded;
                    gameLogic.OnMoveEnded -= OnMoveEnded;
                    gameLogic.OnMoveEnded += OnMoveEnded;
                }
            }
        }

        public void UpdateArrowRotation()
        {
            ArrowObject.WorldRotation = GetCurrentRotation();
        }
        
        public void SetPropertiesOverriden()
        {
            this.SetPropertyOverriden("UsedDirections", true);
            this.SetPropertyOverriden("CurrentDirectionIndex", true);
            this.SetPropertyOverriden("ClockWiseRotation", true);
            this.GameObject.SetPropertyOverriden("LocalPosition",true);
        }

        [Verb]
        [Category(configCategory)]
        public void PositionArrowToNextStateEditor()
        {
            ChangeCurrentDirectionIndex();
            ArrowObject.WorldRotation = GetCurrentRotation();
            this.SetPropertyOverriden("CurrentDirectionIndex", true);
        }

        private void OnExploded()
        {
            explosive.OnBeforeExploded -= OnExploded;
            // The rotation is split into angle and axis; multiplying by the axis Z component gives
            // the VFX a signed angle about Z.
            ArrowObject.WorldRotation.ToAngleAxis(out Angle rotationAngle, out Vector3 rotationAxis);
            explosive.VfxRotationAngle = rotationAngle * rotationAxis.Z;
            ArrowObject.Enabled = false;
        }

        private void OnMoveEnded()
        {
            if (tile.IsInMagnetic == false)
            {
                PositionArrowToNextState();
            }
        }

        private void PositionArrowToNextState()
        {
            ChangeCurrentDirectionIndex();
            // Input stays blocked under the "Lightning" key until the rotation finishes or OnStop
            // runs.
            inputBlock = inputHandler.BlockInput("Lightning");
            // The current Z angle is made positive so the distance to the positive target is
            // measured in the same range.
            float currentZ = ArrowObject.WorldRotation.YawPitchRoll.Z.ToPositiveAngle();
            float nextZRotation = GetCurrentZRotation();

            Time calculateRotationTime = CalculateRotationTime(currentZ, nextZRotation);

            Action actionOnCoroutineFinished = OnRotationCoroutineFinished;
            rotationCoroutine = base.GameObject.AddComponent<Coroutine>(ArrowObject.AngularRotationZ(currentZ, nextZRotation, calculateRotationTime,ClockWiseRotation, actionOnCoroutineFinished));
            // The coroutine is kept in the disabler's exception list while it runs and removed
            // when it finishes.
            objectDisabler.ExceptionComponents.Add(rotationCoroutine);

            void OnRotationCoroutineFinished()
            {
                objectDisabler.ExceptionComponents.Remove(rotationCoroutine);
                inputBlock?.Dispose();
            }
        }

        Time CalculateRotationTime(float startZRotation, float endZRotation)
        {
            float endRotationPositive = endZRotation.ToPositiveAngle();
            float distance = startZRotation.CalculateRotationDistance(endRotationPositive, ClockWiseRotation);
            // For example, a 60° turn with RotationTimeMS 50 takes 50 × 6 = 300 ms.
            return Time.FromMilliseconds(RotationTimeMS * (distance / 10.0f));
        }

        private void ChangeCurrentDirectionIndex()
        {
            // With 6 directions, clockwise from index 5 goes to 6 and wraps to 0;
            // counter-clockwise from 0 goes to -1 and wraps to 5.
            CurrentDirectionIndex += (ClockWiseRotation ? 1 : -1);
            if (CurrentDirectionIndex < 0)
            {
                CurrentDirectionIndex = UsedDirections.Count - 1;
            }
            else if (CurrentDirectionIndex >= UsedDirections.Count)
            {
                CurrentDirectionIndex = 0;
            }
        }

        private Quaternion GetCurrentRotation()
        {
            float currentZRotation = GetCurrentZRotation();
            return ArrowObject.WorldRotationFromYPR(0, 0, currentZRotation);
        }

        private float GetCurrentZRotation()
        {
            // The modulo wraps an index above the count; for example, 7 with 6 directions selects
            // index 1.
            Directions currentDirection = UsedDirections[CurrentDirectionIndex % UsedDirections.Count];
            // For example, a direction whose ToInt is 2 gives 2 × 60 + 30 = 150 degrees.
            float currentZRotation = currentDirection.ToInt() * DegreeRotation + OffsetRotation;
            return currentZRotation;
        }

        /// <summary>
        /// Switches both the cloud and arrow animators to the InsideClamClipName clip.
        /// </summary>
        public void ChangeAnimation()
        {
            // cloud
            CloudObject.GetComponent<EmbeddedAnimatorComponent>().CurrentClipName = InsideClamClipName;
            ArrowObject.GetComponent<EmbeddedAnimatorComponent>().CurrentClipName = InsideClamClipName;
        }
    }
}
