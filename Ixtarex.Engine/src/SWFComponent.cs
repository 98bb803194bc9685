/*
 * Hosts a Flash-style UI stage as a root UI component. It advances the stage each frame, renders
 * it through FlashEngine, fits it to the viewport and feeds it touch and mouse input. The
 * constructor creates the native display context and the TouchManager, and OnCreate creates a
 * command list. CreateRoot builds the stage, OnStart installs the input hook and localization
 * handlers, and OnStop, DestroyRoot and OnDestroy undo these steps. On each render, OnBeforeRender
 * collects display callbacks from the stage and then replays them either into a recorded command
 * list or directly on the render context. TouchManager raycasts each pointer into the stage, keeps
 * one Controller per touch id and turns raw events into begin, move, end, tap, hold, over, out and
 * focus events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Display;
using System.Linq;

namespace Ixtarex.Engine
{
	[KeepInHeadlessModeAttribute(false)]
	[Component("UI/SWF Component", false)]
	public class SWFComponent : UIRootComponent, ILoadingScreenProvider
	{
		/// <summary>
		/// Process-wide values shared by every instance; both default to 2048.
		/// </summary>
		public static int GlyphTextureSize { get; set; } = 2048;
		public static int BitmapTextureSize { get; set; } = 2048;
		
		/// <summary>
		/// FontScale returns this shared value instead of asking FlashEngine.
		/// </summary>
		public static float GlobalFontScale { get; set; } = 1.0f;

		/// <summary>
		/// Read only in OnStart when the input hook is created, so a change takes effect on the
		/// next start.
		/// </summary>
		public uint InputPriority { get; set; } = 50;
		/// <summary>
		/// When false, touch events are not consumed, and an Ended event still drops that touch's
		/// controller; OnStart sets it back to true.
		/// </summary>
		[Browsable(false)]
		[Templates.TemplateIgnore(true)]
		public bool CanProcessInputs { get; set; } = true;

		/// <summary>
		/// When set, touch coordinates are multiplied by this matrix before hit-testing, and points
		/// that land outside the stage viewport are ignored; OnStart clears it.
		/// </summary>
		[Templates.TemplateIgnore(true)]
		[Browsable(false)]
		public Matrix? TouchEventsExternalTransform { get; set; } = null;

		/// <summary>
		/// Looked up from World on every access; used when the language changes to clear fonts.
		/// </summary>
		private MenuManager MenuManager { get { return World.GetApplicationSystem<MenuManager>(); } }

		/// <summary>
		/// Raycaster object used for SWF objects selection
		/// </summary>
		public IRaycaster Raycaster { get; set; } = new DefaultRaycaster();

		private Profiler.EventType SWFEventType = Profiler.GetEventType("C#/SWF");

		public TouchManager Input { get { return touchManager; } }

		/// <summary>
		/// Created in CreateRoot and null before that and after DestroyRoot, which is why most
		/// members check it.
		/// </summary>
		protected Stage stage;

		/// <summary>
		/// Design resolution that UpdateScale fits into the viewport; a non-positive axis turns
		/// scaling off.
		/// </summary>
		private Vector2 referenceResolution = new Vector2(800.0f, 600.0f);
		private ScaleModes scaleMode;

		/// <summary>
		/// Filled by Stage.Display in OnBeforeRender and replayed in order by the render action; it
		/// is cleared every frame.
		/// </summary>
		private List<DisplayCallback> displayCallbackList = new List<Ixtarex.Engine.UI.Flash.Display.DisplayCallback>();

		public bool MultiTouch { get; set; } = true;

		[Obsolete]
		public bool MultiThreadedRender { get; set; } = true;

		/// <summary>
		/// Exists only between OnStart and OnStop, and only when ManualInput is false.
		/// </summary>
		private InputManager.InputHook inputHook = null;
		private TouchManager touchManager = null;

		/// <summary>
		/// Bound around every render pass, executed by OnRender and OnEndRenderLayer, and released
		/// on the render context in OnDestroy.
		/// </summary>
		private IntPtr displayContext = IntPtr.Zero;

		/// <summary>
		/// Created in OnCreate and used only when the render thread is enabled, to record draw
		/// calls for later execution.
		/// </summary>
		private IntPtr swfCommandList = IntPtr.Zero;

		/// <summary>
		/// Added on top of the centering translation that UpdateScale computes.
		/// </summary>
		private Vector3 viewOffset = new Vector3(0, 0, 0);

		public SWFComponent()
		{
			touchManager = new TouchManager(this);
			UpdateOnPause = true;

			// Lets a regained window focus cancel stale touches through TouchManager.Reset;
			// removed again in OnDestroy.
			World.AppFocusGained += AppFocusGainedHandler;

			displayContext = FlashEngine.Instance.CreateDisplayContext();
		}

		public override void OnStart()
		{
			base.OnStart();

			// With ManualInput set, no hook is installed and the caller must pass events to
			// Input.ProcessInput itself.
			if (!ManualInput)
			{
				// The hook calls touchManager.ProcessInput, whose bool result reports whether the
				// event is consumed.
				inputHook = new InputManager.InputHook(touchManager.ProcessInput, InputPriority, World);
			}

			if (World.GetLocalization() != null)
			{
				World.GetLocalization().LanguageChanged += Localization_LanguageChanged;
				World.GetLocalization().PostLanguageChanged += Localization_PostLanguageChanged;
			}

			// Restores input acceptance and drops any external touch transform so a previous run's
			// settings do not carry over.
			CanProcessInputs = true;
			TouchEventsExternalTransform = null;
		}

		public override void OnStop()
		{
			base.OnStop();

			// The null-conditional covers the ManualInput case, where no hook was created.
			inputHook?.Dispose();
			inputHook = null;

			if (World.GetLocalization() != null)
			{
				World.GetLocalization().LanguageChanged -= Localization_LanguageChanged;
				World.GetLocalization().PostLanguageChanged -= Localization_PostLanguageChanged;
			}
		}

		protected override void OnCreate()
		{
			base.OnCreate();
			// A null Path is passed as an empty string.
			swfCommandList = FlashEngine.CreateCommandList(Path ?? "");
		}

		protected override void OnDestroy()
		{
			// The native display context and the command list are both freed through
			// RenderContext.Run, the same context the render path uses them on.
			GameApplication.Instance.RenderContext.Run(() =>
			{
				FlashEngine.Instance.ReleaseDisplayContext(displayContext);
			});

			base.OnDestroy();

			World.AppFocusGained -= AppFocusGainedHandler;

			GameApplication.Instance.RenderContext.Run(() =>
			{
				FlashEngine.DestroyCommandList(swfCommandList);
				swfCommandList = IntPtr.Zero;
			});
		}

		/// <summary>
		/// Used as the depth of the raycast origin when hit-testing input.
		/// </summary>
		public float CameraDistance { get { return SWFFile.GetCameraDistance(); } }

		public Stage Stage { get { return stage; } }

		[Browsable(false)]
		[Templates.TemplateIgnore(true)]
		public bool VisibleInAllViews { get; set; }

		public bool ManualInput { get; set; }

		/// <summary>
		/// Gets or sets the global font scale
		/// </summary>
		public float FontScale
		{
			get { return SWFComponent.GlobalFontScale; }
			// The setter goes to FlashEngine, while the getter reads GlobalFontScale.
			set { FlashEngine.Instance.SetFontScale(value); }
		}
		
		/// <summary>
		/// Gets or sets the global maximum font scale
		/// </summary>
		public float FontMaxScale
		{
			get { return FlashEngine.Instance.GetFontMaxScale(); }
			set { FlashEngine.Instance.SetFontMaxScale(value); }
		}

		/// <summary>
		/// Gets or sets the glyph texture cache size
		/// </summary>
		public Vector2 GlyphTextureCacheSize
		{
			get { return FlashEngine.Instance.GetGlyphTextureCacheSize(); }
			// The new size is posted to World.Context, so it applies later and an immediate read
			// can still return the old size; BitmapTextureCacheSize applies at once.
			set { World.Context.Post(x => FlashEngine.Instance.SetGlyphTextureCacheSize(value), null); }
		}

		/// <summary>
		/// Gets or sets the bitmap texture cache size
		/// </summary>
		public Vector2 BitmapTextureCacheSize
		{
			get { return FlashEngine.Instance.GetBitmapTextureCacheSize(); }
			set { FlashEngine.Instance.SetBitmapTextureCacheSize(value); }
		}

		/// <summary>
		/// ReferenceResolution, ScaleMode and ViewOffset each rerun UpdateScale on set; this does
		/// nothing until the stage exists.
		/// </summary>
		public Vector2 ReferenceResolution
		{
			get { return referenceResolution; }
			set
			{
				referenceResolution = value;
				UpdateScale();
			}
		}

		public ScaleModes ScaleMode
		{
			get { return scaleMode; }
			set
			{
				scaleMode = value;
				UpdateScale();
			}
		}

		[Templates.TemplateIgnore(true)]
		public Vector3 ViewOffset
		{
			get { return viewOffset; }
			set
			{
				viewOffset = value;
				UpdateScale();
			}
		}

		/// <summary>
		/// Loads SWF related resources.<br/>
		/// Warning: This is called only by the game engine and should not be overriden.
		/// </summary>
		protected internal override void CreateRoot()
		{
			// The resize handler is attached before the first Resize so that, if the resize raises
			// StageResized, scaling is computed straight away.
			stage = new Stage(this);
			stage.StageResized += Stage_StageResized;
			stage.Resize(RenderTarget.ScreenRenderTarget.Width, RenderTarget.ScreenRenderTarget.Height);

			// The raycaster needs the stage before any input can be hit-tested.
			Raycaster.SetStage(stage);

			base.CreateRoot();
		}

		void Stage_StageResized(object sender, EventArgs e)
		{
			UpdateScale();
		}

		/// <summary>
		/// Deletes any SWF related resources.<br/>
		/// Warning: This is called only by the game engine and should not be overriden.
		/// </summary>
		internal override void DestroyRoot()
		{
			// The null check lets a repeated call do nothing; the stage is detached from the
			// raycaster and event before disposal.
			base.DestroyRoot();

			if (stage != null)
			{
				Raycaster.SetStage(null);
				stage.StageResized -= Stage_StageResized;
				stage.Dispose();
				stage = null;
			}
		}

		/// <summary>
		/// Called when the component advances<br/>
		/// </summary>
		protected override void Advance()
		{
			base.Advance();

			// Stage time moves only while the world runs, or when UpdateOnLoad is set, and never
			// while play mode is paused.
			bool shouldAdvance = (World.IsRunning || UpdateOnLoad) && World.PlayMode != PlayMode.PlayingPaused;

			Time delta = World.DeltaTime;
			// The stage receives the frame delta as a TimeSpan built from its millisecond value.
			TimeSpan stageDelta = TimeSpan.FromMilliseconds(delta.Milliseconds);

			if (stage != null)
			{
				if (shouldAdvance)
				{
					stage.DoAdvance(ref stageDelta);
				}
			}

			// Hold detection runs on every advance, even when the stage does not advance.
			touchManager.ProcessUpdates();
		}

		/// <summary>
		/// Called when the component renders<br/>
		/// </summary>
		/// <param name="renderInfo">This structure contains rendering information like the affected view, target and rendertarget.</param>
		public override void OnBeforeRender(RenderInfo renderInfo)
		{
			// Nothing is prepared for a view unless the component is visible in all views or the
			// menu is visible in this one.
			if (VisibleInAllViews || renderInfo.MenuVisible)
			{
				if (stage != null)
				{
					// Resizing to this view's size each frame can raise StageResized and so
					// rescale the stage.
					stage.Resize(renderInfo.Width, renderInfo.Height);

					// Stage.Display appends one callback per object to draw, so the list must
					// start empty each frame.
					displayCallbackList.Clear();

					if (stage != null)
					{
						var displayParams = new DisplayParams(Matrix.Identity,
						   Ixtarex.Engine.UI.Flash.Geom.ColorTransform.Identity,
						   BlendMode.Normal,
						   false,
						   displayCallbackList,
						   DisplayMode.Normal);

						stage.Display(displayParams);
					}

					// Processes dirty bitmaps, opens a render over the box from the origin to
					// Width×Height, prepares the stage, draws every collected callback in order,
					// then closes the render.
					Action renderAction = () =>
					{
						FlashEngine.Instance.ProcessDirtyBitmapData();

						SWFFile.BeginRender(AxisBox2.FromPoints(Vector2.Zero,
						   new Vector2(renderInfo.Width, renderInfo.Height)));

						SWFFile.PreRender(stage);

						for (int i = 0; i < displayCallbackList.Count; i++)
						{
							var callback = displayCallbackList[i];
							// Detaching the list from each callback's params means DisplayRender
							// receives no list to add to while this loop walks it.
							callback.displayParams.displayCallbackList = null;
							callback.displayObject.DisplayRender(FlashEngine.GetMainRenderHandler(), callback.displayParams);
						}

						SWFFile.EndRender();
					};

					// With a render thread, draw calls are recorded into the recycled command list
					// on this thread, and only their execution is queued on the render context.
					// Without one, the whole action runs on the render context with the display
					// context bound.
					if (GameApplication.RenderThreadEnabled)
					{
						FlashEngine.RecycleCommandList(swfCommandList);
						FlashEngine.SetCommandList(swfCommandList);

							renderAction();

						FlashEngine.SetCommandList(IntPtr.Zero);

						GameApplication.Instance.RenderContext.Run(() =>
					   {
						   FlashEngine.Instance.SetDisplayContext(displayContext);
						   FlashEngine.ExecuteCommandList(swfCommandList);
						   FlashEngine.Instance.SetDisplayContext(IntPtr.Zero);
					   });
					}
					else
					{
						GameApplication.Instance.RenderContext.Run(() =>
					   {
						   FlashEngine.Instance.SetDisplayContext(displayContext);

							   renderAction();

						   FlashEngine.Instance.SetDisplayContext(IntPtr.Zero);
					   });
					}
				}
			}
		}

		/// <summary>
		/// Called when the component renders<br/>
		/// </summary>
		/// <param name="renderInfo">This structure contains rendering information like the affected view, target and rendertarget.</param>
		public override void OnRender(RenderInfo renderInfo)
		{
			// Executes this component's target display lists from its display context during the
			// render pass.
			FlashEngine.Instance.ExecuteTargetDisplayLists(displayContext);
		}

		internal override void OnEndRenderLayer(RenderInfo renderInfo)
		{
			// Executes the remaining display lists of this display context once the render layer
			// ends.
			FlashEngine.Instance.ExecuteDisplayLists(displayContext);
		}

		/// <summary>
		/// Called when the game window reaquires focus
		/// </summary>
		void AppFocusGainedHandler()
		{
			// Reset sends a synthetic move and end for each active touch, so targets are not left
			// mid-gesture after focus was lost.
			touchManager.Reset();
		}

		/// <summary>
		/// Worked example with a 1600×900 viewport and an 800×600 reference: the factors are 2 and
		/// 1.5. ShowAll uses 1.5, so the content is 1200×900 and the translation is (200, 0).
		/// NoBorder uses 2, so the content is 1600×1200 and the translation is (0, -150).
		/// </summary>
		void UpdateScale()
		{
			// The guard avoids dividing by a zero reference size and skips the call before the
			// stage exists.
			if (referenceResolution.X > 0 && referenceResolution.Y > 0 && stage != null)
			{
				var scaleFactorX = stage.GlobalViewport.Width / referenceResolution.X;
				var scaleFactorY = stage.GlobalViewport.Height / referenceResolution.Y;

				var finalScale = 1.0f;
				Vector3 translation = new Vector3();

				switch (scaleMode)
				{
					case ScaleModes.NoScale:
						stage.Scale = new Vector3(1, 1, 1);
						break;

					case ScaleModes.ShowAll:
						finalScale = Math.Min(scaleFactorX, scaleFactorY);
						translation = new Vector3(stage.GlobalViewport.Width / 2.0f - referenceResolution.X * finalScale / 2.0f,
							stage.GlobalViewport.Height / 2.0f - referenceResolution.Y * finalScale / 2.0f, 0.0f);
						break;

					case ScaleModes.NoBorder:
						finalScale = Math.Max(scaleFactorX, scaleFactorY);
						translation = new Vector3(stage.GlobalViewport.Width / 2.0f - referenceResolution.X * finalScale / 2.0f,
							stage.GlobalViewport.Height / 2.0f - referenceResolution.Y * finalScale / 2.0f, 0.0f);
						break;
				}

				// Applied for every mode; with NoScale the scale stays 1 and the translation stays
				// zero, so only viewOffset moves the stage.
				stage.Scale = new Vector3(finalScale, finalScale, 1);
				stage.Translation = translation + viewOffset;
			}
		}


		private void Localization_LanguageChanged(Culture? from, Culture to)
		{
			// Font clearing is posted to World.Context, so it runs later on that context rather
			// than inside the event.
			World.Context.Post(x =>
				   {
					   MenuManager.ClearFonts();
				   }, null);
		}

		private void Localization_PostLanguageChanged(Culture? from, Culture to)
		{
			// Reformats every Textfield under the stage so text picks up the new language; Stage
			// is read when the posted callback runs.
			World.Context.Post(x =>
			   {
				   foreach (var child in Stage.EnumerateAllChildren<Textfield>())
				   {
					   child.FormatText();
				   }
			   }, null);
		}

		protected override SWFComponent FindSWFComponent()
		{
			// This component is its own root, so the lookup ends here.
			return this;
		}

		/// <summary>
		/// Chooses how UpdateScale maps the reference resolution onto the viewport: keep 1:1, fit
		/// entirely, or fill and crop.
		/// </summary>
		public enum ScaleModes
		{
			NoScale,
			ShowAll,
			NoBorder
		};

		/// <summary>
		/// Custom input manager for SWF UI on touch devices
		/// </summary>
		public class TouchManager
		{
			/// <summary>
			/// Times are in milliseconds and compared with event timestamps; distances are in
			/// screen pixels and compared squared.
			/// </summary>
			public static int TAP_DELAY = 1000;
			public static int HOLD_DELAY = 750;
			public static int TAP_MAX_DISTANCE = 40;
			public static int HOLD_MAX_DISTANCE = 20;

			/// <summary>
			/// The squares are computed once at type initialization, so a later change to a
			/// distance constant does not update them.
			/// </summary>
			public static int TAP_MAX_DISTANCE_SQ = TAP_MAX_DISTANCE * TAP_MAX_DISTANCE;
			public static int HOLD_MAX_DISTANCE_SQ = HOLD_MAX_DISTANCE * HOLD_MAX_DISTANCE;


			/// <summary>
			/// Per-pointer state; touches get one each, keyed by touch id, and mouse hover uses a
			/// single one.
			/// </summary>
			private class Controller
			{
				/// <summary>
				/// Decided once when the touch begins, from whether the object hit then can handle
				/// touch events, and returned for every later event of that touch.
				/// </summary>
				public bool consumeInput;

				/// <summary>
				/// True when no other touch was active as this one began.
				/// </summary>
				public bool primary;

				public ulong touchId;

				/// <summary>
				/// Timestamp of the last processed event; the tap window is measured from it, not
				/// from the touch start.
				/// </summary>
				public long? lastEventTime;
				/// <summary>
				/// Start of the current hold timer; null after a hold fires until the next event
				/// restarts it.
				/// </summary>
				public long? lastMoveEventTime;

				public Vector2 beginScreenPos;
				public Vector2 beginStagePos;
				public Vector2 beginLocalPos;

				/// <summary>
				/// Largest squared distance from the begin position seen so far; it decides tap
				/// versus drag and when the hold timer restarts.
				/// </summary>
				public float maxDistanceSq;

				/// <summary>
				/// Object hit by the last event; HOLD goes here, and OUT goes here when the target
				/// changes.
				/// </summary>
				public InteractiveObject topMost;
			}

			/// <summary>
			/// Current focus
			/// </summary>
			public InteractiveObject Focus { get
				{
					// The focus is held weakly, so a collected object reads as no focus.
					InteractiveObject ret = null;
					focus.TryGetTarget(out ret);
					return ret;
				}
				private set { focus.SetTarget(value); }
			}

			/// <summary>
			/// An entry is added on Began and removed on Ended, on release or on Reset; move and
			/// end events without an entry are ignored.
			/// </summary>
			private Dictionary<ulong, Controller> activeControllers = new Dictionary<ulong, Controller>();

			/// <summary>
			/// Created on the first mouse move and kept until Reset.
			/// </summary>
			private Controller hoverController;

			/// <summary>
			/// In single-touch mode, events from any touch id other than this one are not processed
			/// while hasPrimaryTouch is set.
			/// </summary>
			private ulong primaryTouchId;
			private bool hasPrimaryTouch;

			private SWFComponent component;


			/// <summary>
			/// Triggers whenever the current focus is changed
			/// </summary>
			public event EventHandler FocusChanged;
			private WeakReference<InteractiveObject> focus = new WeakReference<InteractiveObject>(null);

			public TouchManager(SWFComponent parent)
			{
				component = parent;
			}

			public bool ProcessInput(InputEvent inputEvent)
			{
				// Touchpad began, moved and ended go to the touch path and mouse moves go to the
				// hover path; any other event is not consumed.
				if (inputEvent.type == InputManager.InputEventType.Touchpad_Began ||
				    inputEvent.type == InputManager.InputEventType.Touchpad_Moved ||
				    inputEvent.type == InputManager.InputEventType.Touchpad_Ended)
				{
					TouchPadEvent tevent = (TouchPadEvent)inputEvent;
					return ProcessInput(tevent);
				}

				if (inputEvent.type == InputManager.InputEventType.Mouse_Moved)
				{
					MouseEvent hevent = (MouseEvent)inputEvent;
					return ProcessInputHover(hevent);
				}

				return false;
			}

			/// <summary>
			/// ProcessTouch first dispatches begin, move or end. A move that changes the target
			/// then sends OUT and OVER, and an end then drops the controller.
			/// </summary>
			private void DispatchInput(TouchPadEvent touchEvent, Controller activeController, InteractiveObject topMost,
				InteractiveObject oldTopMost)
			{
				ProcessTouch(topMost, activeController, touchEvent);

				if (touchEvent.type == InputManager.InputEventType.Touchpad_Moved && topMost != oldTopMost)
				{

					if(PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.UWP)
					{
						// On UWP no OUT or OVER is sent; returning skips nothing else, since the
						// Ended branch below cannot apply to a move.
						return;
					}
					else
					{
						// old topmost os no longer on touch position
						if (oldTopMost != null)
						{
							// The OUT position comes from the old object's own X and Y mapped
							// through its absolute matrix, not from the touch point.
							var absoluteMatrix = oldTopMost.GetAbsoluteMatrix();
							Vector2 pos = absoluteMatrix * new Vector2(oldTopMost.X, oldTopMost.Y);
							Vector2 local = absoluteMatrix.Inverse() * pos;
							Vector2 global = component.Stage.GlobalToLocal(pos);
							TouchEventArgs args = new TouchEventArgs(TouchEventArgs.TouchType.OUT, true, true,
								(int) touchEvent.touchId, activeController.primary, local, global);
							oldTopMost.DispatchTouchOut(args);
						}

						// new topmost has new focus
						if (topMost != null)
						{
							Vector2 screen = new Vector2(touchEvent.pointX, touchEvent.pointY);
							var absoluteMatrix = topMost.GetAbsoluteMatrix();
							Vector2 local = absoluteMatrix.Inverse() * screen;
							Vector2 global = component.Stage.GlobalToLocal(screen);
							TouchEventArgs args = new TouchEventArgs(TouchEventArgs.TouchType.OVER, true, true,
								(int) touchEvent.touchId, activeController.primary, local, global);
							topMost.DispatchTouchOver(args);
						}
					}
				}

				if (touchEvent.type == InputManager.InputEventType.Touchpad_Ended)
				{
					// The controller is removed only after ProcessTouch has used it for END and
					// TAP.
					activeControllers.Remove(touchEvent.touchId);

					if (hasPrimaryTouch)
					{
						if (touchEvent.touchId == primaryTouchId)
						{
							hasPrimaryTouch = false;
						}
					}
				}
			}

			/// <summary>
			/// Processes a touch pad event and returns true if the event should be consumed
			/// </summary>
			public bool ProcessInput(TouchPadEvent touchEvent)
			{
				InteractiveObject topMost = null;

				// Without a stage there is nothing to hit-test.
				if (component.Stage == null)
				{
					return false;
				}

				// In single-touch mode, other touches are ignored but take the primary touch's
				// consume decision.
				if (!component.MultiTouch)
				{
					if (hasPrimaryTouch)
					{
						if (touchEvent.touchId != primaryTouchId)
						{
							Controller primaryController;
							activeControllers.TryGetValue(primaryTouchId, out primaryController);
							return primaryController.consumeInput;
						}
					}
				}

				if (!component.CanProcessInputs)
				{
					// Even while input is disabled, an end still drops its controller so an
					// earlier touch is not left active.
					if (touchEvent.type == InputManager.InputEventType.Touchpad_Ended)
					{
						ReleaseTouch(touchEvent.touchId);
					}
					return false;
				}

				if (component.TouchEventsExternalTransform.HasValue)
				{
					Vector2 screenPos = new Vector2(touchEvent.pointX, touchEvent.pointY);
					screenPos = component.TouchEventsExternalTransform.Value * screenPos;

					// Points outside the stage viewport after the transform are not handled; an
					// end there still releases the touch.
					if(screenPos.X < 0 || screenPos.Y < 0 || 
					   screenPos.X > component.Stage.GlobalViewport.Width || screenPos.Y > component.Stage.GlobalViewport.Height)
					{
						// outside of the swf touch area
						if (touchEvent.type == InputManager.InputEventType.Touchpad_Ended)
						{
							ReleaseTouch(touchEvent.touchId);
						}
						return false;
					}

					// The event is rewritten in place with truncated stage coordinates, so every
					// later step sees the transformed point.
					touchEvent.pointX = (short) screenPos.X;
					touchEvent.pointY = (short) screenPos.Y;
				}

				// get the topmost at touch position
				Line3 touchLine = new Line3();
				// The ray starts at the viewport center, CameraDistance behind the z = 0 plane,
				// and passes through the touch point on that plane, matching a perspective view.
				touchLine.Start = new Vector3(
					component.Stage.GlobalViewport.Width / 2.0f,
					component.Stage.GlobalViewport.Height / 2.0f,
					-component.CameraDistance);

				touchLine.End = new Vector3(
					touchEvent.pointX, touchEvent.pointY,
					0);

				DisplayObject topMostObject = component.Raycaster.Raycast(component.Stage, touchLine,
					SelectionFlags.None);

				// A non-interactive hit is replaced by its parent; a hit with no parent leaves
				// topMost null.
				topMost = topMostObject as InteractiveObject;
				if (topMost == null && topMostObject != null && topMostObject.Parent != null)
				{
					topMost = topMostObject.Parent;
				}

				Controller activeController;
				activeControllers.TryGetValue(touchEvent.touchId, out activeController);

				InteractiveObject oldTopMost = null;
				if (activeController != null)
				{
					oldTopMost = activeController.topMost;
				}

				// Controllers are created only on Began; primary means no other touch was active
				// at that moment.
				if (activeController == null && touchEvent.type == InputManager.InputEventType.Touchpad_Began)
				{
					activeController = new Controller();
					activeController.consumeInput = (topMost != null && topMost.CanHandleTouchEvents());
					activeController.primary = activeControllers.Count == 0;
					activeController.touchId = touchEvent.touchId;

					activeControllers.Add(touchEvent.touchId, activeController);

					if (activeController.primary && !hasPrimaryTouch)
					{
						hasPrimaryTouch = true;
						primaryTouchId = touchEvent.touchId;
					}
				}

				// Events always get a target, but consumeInput was already computed from the null
				// hit, so touches on empty stage area are not consumed.
				if (topMost == null)
				{
					topMost = component.Stage;
				}

				// Moves and ends for touches that never began here are not dispatched or consumed.
				if (activeController == null)
				{
					return false;
				}

				DispatchInput(touchEvent, activeController, topMost, oldTopMost);
				return activeController.consumeInput;
			}

			/// <summary>
			/// Drops a touch's controller without dispatching END or TAP.
			/// </summary>
			private void ReleaseTouch(ulong touchId)
			{
				activeControllers.Remove(touchId);

				if (hasPrimaryTouch && touchId == primaryTouchId)
				{
					hasPrimaryTouch = false;
				}
			}

			/// <summary>
			/// Processes the active controllers and dispatches events
			/// </summary>
			public void ProcessUpdates()
			{
				// Fires HOLD once a controller's hold timer is at least HOLD_DELAY old.
				// maxDistanceSq then becomes 100 × 400 = 40000, well above the tap limit of 1600,
				// so the touch can no longer end as a TAP.
				foreach (var activeController in activeControllers.Values)
				{
					if (activeController.lastMoveEventTime.HasValue)
					{
						if ((PlatformInfo.GetTimeMS() - activeController.lastMoveEventTime.Value) >= HOLD_DELAY)
						{
							if (activeController.topMost != null)
							{
								TouchEventArgs args = new TouchEventArgs(TouchEventArgs.TouchType.HOLD, true, true,
									(int) activeController.touchId, activeController.primary,
									activeController.beginLocalPos, activeController.beginStagePos);
								activeController.topMost.DispatchTouchHold(args);
								activeController.maxDistanceSq = 100 * HOLD_MAX_DISTANCE_SQ;
								// Clearing the timer stops HOLD from repeating on every update
								// until another event restarts it.
								activeController.lastMoveEventTime = null;
							}
						}
					}
				}
			}

			/// <summary>
			/// Resets the manager
			/// </summary>
			public void Reset()
			{
				// A snapshot is iterated because the synthetic end removes entries from the
				// dictionary during the loop.
				foreach (var active in activeControllers.ToArray())
				{
					// The synthetic move to (-1,-1) lets a target change produce OUT before the
					// end arrives.
					TouchPadEvent moved = new TouchPadEvent();
					moved.type = InputManager.InputEventType.Touchpad_Moved;
					moved.touchId = active.Key;
					moved.pointX = -1;
					moved.pointY = -1;

					if (active.Value.lastEventTime.HasValue)
					{
						moved.timestampMS = active.Value.lastEventTime.Value;
					}

					ProcessInput(moved);

					TouchPadEvent end = new TouchPadEvent();
					end.type = InputManager.InputEventType.Touchpad_Ended;
					end.touchId = active.Key;
					end.pointX = -1;
					end.pointY = -1;

					if (active.Value.lastEventTime.HasValue)
					{
						end.timestampMS = active.Value.lastEventTime.Value;
					}

					ProcessInput(end);
				}

				// Clears any controller the synthetic events did not remove, for example when
				// input is disabled or the stage is gone.
				activeControllers.Clear();

				primaryTouchId = 0;
				hasPrimaryTouch = false;

				// reset focus
				SetFocus(null);
				hoverController = null;
			}

			/// <summary>
			/// Dispatches events at a given location
			/// </summary>
			/// <param name="touchEvent"></param>
			/// <param name="controller"></param>
			private void ProcessTouch(InteractiveObject topMost, Controller controller, TouchPadEvent touchEvent)
			{
				// global is the point in stage space; local is the screen point mapped through the
				// inverse of the target's absolute matrix.
				Vector2 screen = new Vector2(touchEvent.pointX, touchEvent.pointY);

				Vector2 global = component.Stage.GlobalToLocal(screen);

				// transform touch position to "object space"
				var absoluteMatrix = topMost.GetAbsoluteMatrix();
				Vector2 local = absoluteMatrix.Inverse() * screen;

				if (touchEvent.type == InputManager.InputEventType.Touchpad_Began)
				{
					TouchEventArgs args = new TouchEventArgs(TouchEventArgs.TouchType.BEGIN, true, true,
						(int) touchEvent.touchId, controller.primary, local, global);
					topMost.DispatchBeginTouch(args);
					// The begin positions are kept so moves can measure distance and HOLD can
					// report where the touch started.
					controller.beginScreenPos = screen;
					controller.beginStagePos = global;
					controller.beginLocalPos = local;
				}
				else if (touchEvent.type == InputManager.InputEventType.Touchpad_Moved)
				{
					TouchEventArgs args = new TouchEventArgs(TouchEventArgs.TouchType.MOVE, true, true,
						(int) touchEvent.touchId, controller.primary, local, global);
					topMost.DispatchTouchMove(args);

					// Example: a touch begins at (100,100) and moves to (120,130), giving a
					// squared distance of 400 + 900 = 1300.
					controller.maxDistanceSq = Math.Max(screen.DistanceSq(controller.beginScreenPos),
						controller.maxDistanceSq);
				}
				else if (touchEvent.type == InputManager.InputEventType.Touchpad_Ended)
				{
					TouchEventArgs args = new TouchEventArgs(TouchEventArgs.TouchType.END, true, true,
						(int) touchEvent.touchId, controller.primary, local, global);
					topMost.DispatchTouchEnd(args);

					// TAP needs an end within TAP_DELAY of the previous event, a travel that never
					// reached 40 pixels (1600 squared) and a target still on a stage. The 1300
					// example qualifies if it ends within 1000 ms.
					if (controller.lastEventTime.HasValue &&
						((touchEvent.timestampMS - controller.lastEventTime.Value) < TAP_DELAY) &&
						(controller.maxDistanceSq < TAP_MAX_DISTANCE_SQ) &&
					    topMost.Stage != null)
					{
						TouchEventArgs args1 = new TouchEventArgs(TouchEventArgs.TouchType.TAP, true, true,
							(int) touchEvent.touchId, controller.primary, local, global);
						topMost.DispatchTouchTap(args1);
					}
				}

				// Focus follows the target of the primary touch on each of its events.
				if (controller.primary)
				{
					SetFocus(topMost);
				}

				// While the touch stays within 20 pixels, the timer set at begin is kept, so HOLD
				// fires 750 ms after touch-down. Once it has strayed further, every event restarts
				// the timer.
				if (controller.maxDistanceSq > HOLD_MAX_DISTANCE_SQ || !controller.lastMoveEventTime.HasValue)
				{
					controller.lastMoveEventTime = touchEvent.timestampMS;
				}

				controller.lastEventTime = touchEvent.timestampMS;
				controller.topMost = topMost;
			}

			/// <summary>
			/// Restores the focus to the stage
			/// </summary>
			public void ResetFocus()
			{
				SetFocus(null);
			}

			/// <summary>
			/// Sets the focus to the given sprite or back to the stage
			/// </summary>
			/// <param name="next">The new element which should receive focus or null</param>
			private void SetFocus(InteractiveObject next)
			{
				if (next != Focus)
				{
					// Compared by reference: the old focus gets FocusOut before the new one gets
					// FocusIn, and nothing fires when focus is unchanged.
					if (Focus != null)
					{
						Focus.DispatchFocusOut(new FocusEventArgs(true, false));
					}

					if (next != null)
					{
						next.DispatchFocusIn(new FocusEventArgs(true, false));
					}

					Focus = next;

					if (FocusChanged != null)
					{
						FocusChanged(this, new EventArgs());
					}
				}
			}

			/// <summary>
			/// Mirrors the OVER and OUT part of DispatchInput for the mouse, with touch id 0, no
			/// platform exception and no controller removal.
			/// </summary>
			private void DispatchHover(MouseEvent mouseEvent, Controller activeController, InteractiveObject topMost,
				InteractiveObject oldTopMost)
			{
				ProcessHover(topMost, hoverController, mouseEvent);

				if (mouseEvent.type == InputManager.InputEventType.Mouse_Moved && topMost != oldTopMost)
				{
					// old topmost os no longer on touch position
					if (oldTopMost != null)
					{
						var absoluteMatrix = oldTopMost.GetAbsoluteMatrix();
						Vector2 pos = absoluteMatrix * new Vector2(oldTopMost.X, oldTopMost.Y);
						Vector2 local = absoluteMatrix.Inverse() * pos;
						Vector2 global = component.Stage.GlobalToLocal(pos);
						TouchEventArgs args = new TouchEventArgs(TouchEventArgs.TouchType.OUT, true, true, 0,
							activeController.primary, local, global);
						oldTopMost.DispatchTouchOut(args);
					}

					// new topmost has new focus
					if (topMost != null)
					{
						Vector2 screen = new Vector2(mouseEvent.pointX, mouseEvent.pointY);
						var absoluteMatrix = topMost.GetAbsoluteMatrix();
						Vector2 local = absoluteMatrix.Inverse() * screen;
						Vector2 global = component.Stage.GlobalToLocal(screen);
						TouchEventArgs args = new TouchEventArgs(TouchEventArgs.TouchType.OVER, true, true, 0,
							activeController.primary, local, global);
						topMost.DispatchTouchOver(args);
					}
				}
			}

			/// <summary>
			/// Processes a mouse event and returns true if the event should be consumed
			/// </summary>
			public bool ProcessInputHover(MouseEvent mouseEvent)
			{
				// Hit-tests like the touch path, but all mouse moves share one controller and no
				// begin or end is ever dispatched.
				InteractiveObject topMost = null;

				if (component.Stage == null)
				{
					return false;
				}

				// get the topmost at touch position
				Line3 touchLine = new Line3();
				touchLine.Start = new Vector3(
					component.Stage.GlobalViewport.Width / 2.0f,
					component.Stage.GlobalViewport.Height / 2.0f,
					-component.CameraDistance);

				touchLine.End = new Vector3(
					mouseEvent.pointX, mouseEvent.pointY,
					0);

				DisplayObject topMostObject = component.Raycaster.Raycast(component.Stage, touchLine,
					SelectionFlags.None);

				topMost = topMostObject as InteractiveObject;
				if (topMost == null && topMostObject != null && topMostObject.Parent != null)
				{
					topMost = topMostObject.Parent;
				}

				InteractiveObject oldTopMost = null;
				if (hoverController != null)
				{
					oldTopMost = hoverController.topMost;
				}

				// consumeInput and primary are fixed by the first mouse move and are not
				// recomputed later.
				if (hoverController == null)
				{
					hoverController = new Controller();
					hoverController.consumeInput = (topMost != null && topMost.CanHandleTouchEvents());
					hoverController.primary = activeControllers.Count == 0;
					hoverController.touchId = 0;
				}

				if (topMost == null)
				{
					topMost = component.Stage;
				}

				if (hoverController == null)
				{
					return false;
				}

				DispatchHover(mouseEvent, hoverController, topMost, oldTopMost);
				return hoverController.consumeInput;
			}

			/// <summary>
			/// Dispatches events at a given location
			/// </summary>
			/// <param name="mouseEvent"></param>
			/// <param name="controller"></param>
			private void ProcessHover(InteractiveObject topMost, Controller controller, MouseEvent mouseEvent)
			{
				// Sends MOVE to the hovered object and stamps lastEventTime from the platform
				// clock instead of the event.
				Vector2 screen = new Vector2(mouseEvent.pointX, mouseEvent.pointY);

				Vector2 global = component.Stage.GlobalToLocal(screen);

				// transform touch position to "object space"
				var absoluteMatrix = topMost.GetAbsoluteMatrix();
				Vector2 local = absoluteMatrix.Inverse() * screen;

				if (mouseEvent.type == InputManager.InputEventType.Mouse_Moved)
				{
					TouchEventArgs args = new TouchEventArgs(TouchEventArgs.TouchType.MOVE, true, true, 0,
						controller.primary, local, global);
					topMost.DispatchTouchMove(args);

					controller.maxDistanceSq = Math.Max(screen.DistanceSq(controller.beginScreenPos),
						controller.maxDistanceSq);
				}

				controller.lastEventTime = PlatformInfo.GetTimeMS();
				controller.topMost = topMost;
			}
		}
	}
}
