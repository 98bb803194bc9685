using System;

namespace Game
{
	public static class Colors {
		public static Ixtarex.Engine.Color fromColor {get; private set;} = new Ixtarex.Engine.Color(1.0f, 1.0f, 1.0f, 0.0f);
		public static Ixtarex.Engine.Color toColor {get; private set;} = new Ixtarex.Engine.Color(1.0f, 1.0f, 1.0f, 1.0f);
	}

	//Store an action so it can be invoked later even if it was subscribed after the initial invocation
	public class DeferredAction<T> {
		private Action<T> action;
		public bool IsInvoked {get; private set;}
		private T obj;

		public void Invoke(T obj) {
			if (!IsInvoked) {
				this.obj = obj;
				IsInvoked = true;
				action?.Invoke(obj);
				// Handlers are dropped after firing, so removing one later has no effect.
				action = null;
			}
		}

		public void Reset() {
			IsInvoked = false;
			action = null;
			// Clears the stored value so a reused holder doesn't hand the old value to new
			// handlers.
			this.obj = default(T);
		}

		public static DeferredAction<T> operator+(DeferredAction<T> a, Action<T> b) {
			// Late subscribers are called right away instead of being stored.
			if (a.IsInvoked) {
				b?.Invoke(a.obj);
			}
			else {
				a.action += b;
			}
			return a;
		}

		public static DeferredAction<T> operator-(DeferredAction<T> a, Action<T> b) {
			a.action -= b;
			return a;
		}
	}

	//Store an action so it can be invoked later even if it was subscribed after the initial invocation
	public class DeferredAction {
		private Action action;
		public bool IsInvoked {get; private set;}

		public void Invoke() {
			if (!IsInvoked) {
				IsInvoked = true;
				action?.Invoke();
				action = null;
			}
		}

		public void Reset() {
			IsInvoked = false;
			action = null;
		}

		public static DeferredAction operator+(DeferredAction a, Action b) {
			if (a.IsInvoked) {
				b?.Invoke();
			}
			else {
				a.action += b;
			}
			return a;
		}

		public static DeferredAction operator-(DeferredAction a, Action b) {
			a.action -= b;
			return a;
		}
	}
}
