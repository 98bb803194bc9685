/*
 * Receives raw engine input through an InputHook. It turns back-key releases and right mouse
 * presses into OnBackKeyReleased. Touches go to pointer handlers whose 2D colliders contain the
 * touch's projection onto the XY plane. Blocking is delegated to an InputBlocker: while any block
 * is live, each event is consumed after back-key handling and no pointer handler runs. The
 * blocker's availability event is relayed as OnInputAvailable, wired in OnPostStart and unwired in
 * OnStop.
 */
using Game.Utils;
using Game.Utils.Collider;
using Ixtarex.Engine;
using static Ixtarex.Engine.InputManager;
using Ixtarex.Engine.UI.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Ixtarex.Firebase.Crashlytics;

namespace Game.Components
{
    [Component("Components/Input handler", false)]
    public class InputHandler : Component
    {
        public event Action OnBackKeyReleased;
        
        public event Action OnInputAvailable;

        public Vector2 LastTouchScreenPos { get; private set; }

        private InputHook inputHook;
        /// <summary>
        /// Set by a back-key press and cleared by the release, so a release with no matching press
        /// is ignored.
        /// </summary>
        private bool isKeyDownPressed = false;
        private InputBlocker inputBlocker = new InputBlocker();

        public bool InputBlocked => inputBlocker.IsInputBlocked;

        public IReadOnlyList<InputBlockScope> InputBlocks => inputBlocker.InputBlocks;
        
        public override void OnPostStart()
        {
            // ProcessInput is the hook's callback and returns true once it has handled an event.
            inputHook = new InputHook(new InputHook.OnInputEvent(this.ProcessInput), 40u, this.World);
            inputBlocker.OnInputAvailable += RaiseInputAvailable;
        }

        private void RaiseInputAvailable() => OnInputAvailable?.Invoke();

        public override void OnStop()
        {
            base.OnStop();
            inputHook?.Dispose();
            inputHook = null;

            foreach (var block in InputBlocks)
            {
            }
            
            inputBlocker.Stop();
            inputBlocker.OnInputAvailable -= RaiseInputAvailable;
        }

        /// <summary>
        /// The caller's file path is captured here and passed on explicitly, so scopes are tagged
        /// with the code that asked for the block rather than with this file.
        /// </summary>
        public InputBlockScope BlockInput([CallerFilePath] string blockerID = null)
        {
            var inputBlock = inputBlocker.BlockInput(this, blockerID);
            return inputBlock;
        }

        public void ClearInputBlocks()
        {
            inputBlocker.ClearInputBlocks();
        }

        private bool ProcessInput(InputEvent inputEvent)
        {
            if (inputEvent is KeyboardEvent keyboardEvent)
            {
                if (keyboardEvent.key == Key.KEY_BACK)
                {
                    if (keyboardEvent.type == InputEventType.IET_BUTTON_DOWN)
                    {
                        isKeyDownPressed = true;
                    }
                    else if (isKeyDownPressed && keyboardEvent.type == InputEventType.IET_BUTTON_UP)
                    {
                        isKeyDownPressed = false;
                        OnBackKeyReleased?.Invoke();
                    }
                }
            }
            else if (inputEvent is MouseEvent mouseEvent)
            {
                if (mouseEvent.button == MouseButton.MOUSE_RIGHT_BUTTON)
                {
                    if (mouseEvent.type == InputEventType.IET_MOUSE_BUTTON_DOWN)
                    {
                        // A right mouse press is also reported as a back key release.
                        OnBackKeyReleased?.Invoke();
                    }
                }
            }

            // Back-key and right-button handling above still runs while input is blocked. Only the
            // touch routing below is skipped, and the event counts as handled.
            if (InputBlocked) return true;
            
            switch (inputEvent.type)
            {
                case InputEventType.IET_TOUCH_BEGAN:
                    TouchPadEvent handle = (TouchPadEvent) inputEvent;
                    // The raw point is stored here, while the hit tests below use the normalized
                    // point.
                    LastTouchScreenPos = new Vector2(handle.pointX, handle.pointY);
                    if (World.MainCamera != null)
                    {
                        // Click-through handlers are left out of hit testing. Handlers are tried
                        // in enumeration order, and the first one hit receives the press and ends
                        // the search, so overlapping colliders are resolved by that order.
                        var component = World.EnumerateActiveComponents<IPointerDownHandler>().Where(handler => !handler.IsClickThrough);
                        foreach (var script in component)
                        {
                            var collider = script.GameObject.GetComponent<Collider2D>();
                            // A handler without a Collider2D, or with a disabled one, is never
                            // hit.
                            if (collider != null && collider.Enabled)
                            {
                                var touchPoint = handle.GetNormalizedPoint();
                                var touchWolrdPos = ProjectTouchPosition(touchPoint);
                                if (collider.Intersects(touchWolrdPos))
                                {
                                    // The touched point and the object's name are recorded as
                                    // Crashlytics custom keys before the handler runs.
                                    FirebaseCrashlytics.Instance.SetCustomKey("LastTouchedObjectPosition", touchPoint.ToString());
                                    FirebaseCrashlytics.Instance.SetCustomKey("LastTouchedObject", script.GameObject.Name);

                                    script.OnPointerDown();
                            
                                    return true;
                                }
                            }
                        }
                    }
                    break;
                case InputEventType.IET_TOUCH_MOVED:
                    var move = (TouchPadEvent)inputEvent;
                    LastTouchScreenPos = new Vector2(move.pointX, move.pointY);
                    break;
                case InputEventType.IET_TOUCH_ENDED:
                    var end = (TouchPadEvent)inputEvent;
                    LastTouchScreenPos = new Vector2(end.pointX, end.pointY);
                    if (World.MainCamera != null)
                    {
                        // Unlike touch began, release handlers are not filtered for click-through,
                        // and the collider's Enabled flag is not checked.
                        foreach (IPointerUpHandler script in World.EnumerateActiveComponents<IPointerUpHandler>())
                        {
                            var collider = script.GameObject.GetComponent<Collider2D>();
                            if (collider != null)
                            {
                                var touchPoint = end.GetNormalizedPoint();
                                var touchWolrdPos = ProjectTouchPosition(touchPoint);
                                if (collider.Intersects(touchWolrdPos))
                                {
                                    script.OnPointerUp();
                            
                                    return true;
                                }
                            }
                        }
                    }
                    break;
            }
            // Touch moves, misses and all other event types are reported as not handled.
            return false;
        }

        private Vector2 ProjectTouchPosition(Vector2 touchScreenRatio)
        {
            // The camera turns the normalized screen point into a ray. Its hit on the XY plane
            // gives the world point, keeping only x and y.
            var ray = World.MainCamera.ScreenRatioToWorld(touchScreenRatio);
            return Plane.XY.IntersectWithLine(ray).ToVector2();
        }

        [Debug("Debug")]
        public static void ClearInputBlockCheat()
        {
            var inputHandler = GameApplication.Instance.World.GetGlobalComponent<InputHandler>();
            inputHandler.ClearInputBlocks();
        }
    }
}
