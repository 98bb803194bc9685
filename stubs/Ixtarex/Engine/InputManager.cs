// Stand-in for the Ixtarex engine's InputManager system and input events (native engine library absent).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine
{
	public class InputManager : ISystem
	{
		public enum InputEventType
		{
			None = 0,
			Touchpad_Began = 1,
			IET_TOUCH_BEGAN = Touchpad_Began,
			TouchEventDown = Touchpad_Began,
			TDOWN = Touchpad_Began,
			TouchPadBegin = Touchpad_Began,
			Touchpad_Moved = 2,
			IET_TOUCH_MOVED = Touchpad_Moved,
			TouchEventMove = Touchpad_Moved,
			TouchPadMove = Touchpad_Moved,
			Touchpad_Ended = 3,
			IET_TOUCH_ENDED = Touchpad_Ended,
			TouchEventUp = Touchpad_Ended,
			TUP = Touchpad_Ended,
			TouchPadEnd = Touchpad_Ended,
			TOUCHPAD_FINGERUP = Touchpad_Ended,
			Mouse_Moved = 4,
			IET_MOUSE_BUTTON_DOWN = 5,
			MOUSE_BUTTONUP = 6,
			MouseWheel = 7,
			IET_BUTTON_DOWN = 8,
			IET_BUTTON_UP = 9,
			KEYBOARD_KEYUP = IET_BUTTON_UP,
		}

		public enum Key
		{
			KEY_UNKNOWN = 0,
			KEY_BACK = 1,
			BACK = KEY_BACK,
		}

		public enum MouseButton
		{
			MOUSE_LEFT_BUTTON = 0,
			MOUSE_BUTTON_LEFT = MOUSE_LEFT_BUTTON,
			MOUSE_RIGHT_BUTTON = 1,
			MOUSE_MIDDLE_BUTTON = 2,
		}

		public enum WCPInteraction
		{
			NoInput,
			Touch,
			WCP_INTERACTION_TYPE_TOUCHSCREEN = Touch,
			TOUCHPAD,
			Tablet,
			Pen,
			Mouse_Keyboard,
			WCP_Mouse,
			WCP_INTERACTION_TYPE_POINTER = WCP_Mouse,
			WCP_Keyboard,
			Keyboard,
			Camera,
			Clicker,
			ContentWithoutInput,
			DRAG_COLLECT,
			DRAG_GAMEPLAY_BLOCK_HORIZONTAL,
			DirectionalMovement,
			HoldingHand,
			MultipleParkingOne,
			TwoPersonJoin,
			UnknownHand,
			TOUCHPAD4F,
			TOUCHPAD4T
		}

		public class InputHook : IDisposable
		{
			public delegate bool OnInputEvent(InputEvent inputEvent);

			public InputHook(OnInputEvent handler, uint priority, World world)
			{
				Handler = handler;
				Priority = priority;
				World = world;
				lock (hooks)
					hooks.Add(this);
			}

			public OnInputEvent Handler { get; }
			public uint Priority { get; }
			public World World { get; }

			public void Dispose()
			{
				lock (hooks)
					hooks.Remove(this);
			}
		}

		private static readonly List<InputHook> hooks = new List<InputHook>();

		public Mouse Mouse { get; } = new Mouse();

		public event Action<IInputDevice> OnDeviceConnect;
		public event Action<IInputDevice> OnDeviceDisconnected;

		public WCPInteraction WCP_GetInteractionType() => WCPInteraction.Touch;

		public static bool Dispatch(InputEvent inputEvent)
		{
			InputHook[] ordered;
			lock (hooks)
				ordered = hooks.OrderByDescending(h => h.Priority).ToArray();
			foreach (var hook in ordered)
				if (hook.Handler(inputEvent))
					return true;
			return false;
		}

		[System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		private static extern bool InputManager_PollTouch(out int type, out ulong id, out float x, out float y, out long ms);

		void ISystem.OnCreate() { }

		void ISystem.OnUpdate(double dt)
		{
			while (InputManager_PollTouch(out int type, out ulong id, out float x, out float y, out long ms))
				Dispatch(new TouchPadEvent { type = (InputEventType)type, touchId = id, pointX = x, pointY = y, timestampMS = ms });
		}

		void ISystem.OnDestroy() { }
	}

	public class InputEvent
	{
		public InputManager.InputEventType type;
	}

	public class KeyboardEvent : InputEvent
	{
		public InputManager.Key key;
	}

	public class MouseEvent : InputEvent
	{
		public InputManager.MouseButton button;
		public int wheel;
		public float pointX;
		public float pointY;

		public Vector2 GetNormalizedPoint() => new Vector2(pointX / Math.Max(1, PlatformInfo.ScreenPixelWidth), pointY / Math.Max(1, PlatformInfo.ScreenPixelHeight));
	}

	public class TouchPadEvent : InputEvent
	{
		public ulong touchId;
		public float pointX;
		public float pointY;
		public long timestampMS;

		public Vector2 GetNormalizedPoint() => new Vector2(pointX / Math.Max(1, PlatformInfo.ScreenPixelWidth), pointY / Math.Max(1, PlatformInfo.ScreenPixelHeight));
	}

	public interface IInputDevice
	{
	}

	public class Keyboard : IInputDevice
	{
		public enum Key
		{
			UNKNOWN = 0,
			BACK = 1,
		}

		public delegate void KeyChangedDelegate(Key key, bool isDown);

		public event KeyChangedDelegate KeyChangedEvent;
	}

	public class Mouse : IInputDevice
	{
		public int Wheel { get; set; }

		public event EventHandler InputReceived;
	}
}
