// Stand-in for the Ixtarex engine's Tween: interpolates same-named numeric properties of a target, advanced by Ticker.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace Ixtarex.Engine.UI.Animation
{
	public class Tween
	{
		public delegate double EaseDelegate(double t, double b, double c, double d);
		public delegate void DelayedDelegate(object param);

		private static readonly List<Tween> active = new List<Tween>();

		private sealed class Channel
		{
			public Func<object> Get;
			public Action<object> Set;
			public Type Type;
			public object FromValue, ToValue;
			public double From, To;
		}

		private readonly List<Channel> channels = new List<Channel>();
		private TweenProperties properties;
		private TweenCancellationToken token;
		private TaskCompletionSource<bool> completion;
		private float elapsed;
		private bool started;
		private int cycle;
		private bool reversed;
		private bool fromMode, fromToMode;

		public Tween() : this(null, 0f, null) { }

		public Tween(object target, float duration = 0f, TweenProperties properties = null, TweenCancellationToken cancellationToken = null)
		{
			Target = target;
			Duration = duration;
			this.properties = properties?.Copy() ?? new TweenProperties();
			Delay = this.properties.Delay;
			token = cancellationToken;
			if (token != null) token.CancellationEvent += OnCancelled;
		}

		public Tween(object target, float duration, TweenProperties properties, float delay, TweenCancellationToken cancellationToken = null)
			: this(target, duration, properties, cancellationToken)
		{
			Delay = delay;
		}

		public Tween(object target, float duration, object toValues, TweenCancellationToken cancellationToken = null)
			: this(target, duration, toValues as TweenProperties ?? new TweenProperties(toValues), cancellationToken) { }

		public object Target { get; set; }
		public float Duration { get; set; }
		public float Delay { get; set; }
		public bool IsPaused { get; private set; }
		public TweenCancellationToken CancellationToken { get { return token; } }
		public TweenProperties Properties { get { return properties; } }

		public object ToValues { get { return properties.ToValues; } set { properties.ToValues = value; } }
		public object FromValues { get { return properties.FromValues; } set { properties.FromValues = value; } }
		public EaseDelegate Ease { get { return properties.Ease; } set { properties.Ease = value; } }

		public float ProgressRatio { get { return Duration <= 0 ? (started ? 1f : 0f) : System.Math.Min(1f, elapsed / Duration); } }

		public Action<object> OnComplete { get { return properties.OnComplete; } set { properties.OnComplete = value; } }
		public Action<object> OnUpdate { get { return properties.OnUpdate; } set { properties.OnUpdate = value; } }
		public Action<object> OnStart { get { return properties.OnStart; } set { properties.OnStart = value; } }
		public object OnStartParam { get { return properties.OnStartParam; } set { properties.OnStartParam = value; } }
		public object OnUpdateParam { get { return properties.OnUpdateParam; } set { properties.OnUpdateParam = value; } }
		public object OnCompleteParam { get { return properties.OnCompleteParam; } set { properties.OnCompleteParam = value; } }

		public static Tween To(object target, float duration, object properties, TweenCancellationToken cancellationToken = null)
		{
			var t = new Tween(target, duration, properties, cancellationToken);
			t.Play();
			return t;
		}

		public static Tween From(object target, float duration, object properties, TweenCancellationToken cancellationToken = null)
		{
			var t = new Tween(target, duration, properties, cancellationToken);
			t.fromMode = true;
			t.Play();
			return t;
		}

		public static Tween To(object target, float duration, object properties, float delay, TweenCancellationToken cancellationToken = null)
		{
			var props = (properties as TweenProperties)?.Copy() ?? new TweenProperties(properties);
			props.Delay = delay;
			return To(target, duration, props, cancellationToken);
		}

		public static Tween FromTo(object target, float duration, TweenProperties properties, object fromValues, object toValues, TweenCancellationToken cancellationToken = null)
		{
			var props = properties.Copy();
			props.FromValues = fromValues;
			props.ToValues = toValues;
			return FromTo(target, duration, props, cancellationToken);
		}

		public static Tween FromTo(object target, float duration, object fromValues, object toValues, TweenCancellationToken cancellationToken = null)
		{
			var props = (toValues as TweenProperties)?.Copy() ?? new TweenProperties(toValues);
			if (fromValues is TweenProperties fp)
			{
				props.Ease = props.Ease ?? fp.Ease;
				props.Delay = System.Math.Max(props.Delay, fp.Delay);
				fromValues = fp.ToValues ?? fp.FromValues;
			}
			props.FromValues = fromValues;
			var t = new Tween(target, duration, props, cancellationToken);
			t.fromToMode = true;
			t.Play();
			return t;
		}

		public static Tween FromTo(object target, float duration, TweenProperties properties, TweenCancellationToken cancellationToken = null)
		{
			var t = new Tween(target, duration, properties, cancellationToken);
			t.fromToMode = true;
			t.Play();
			return t;
		}

		public static Tween DelayedCall(float delay, DelayedDelegate callback, object param = null, TweenCancellationToken cancellationToken = null)
		{
			var t = new Tween(null, 0f, new TweenProperties { Delay = delay, OnCompleteParam = param, OnComplete = p => callback?.Invoke(p) }, cancellationToken);
			t.Play();
			return t;
		}

		public bool IsRunning() { lock (active) return active.Contains(this) && !IsPaused; }

		public Tween Play()
		{
			IsPaused = false;
			if (token != null && token.HasBeenInvoked) return this;
			lock (active) if (!active.Contains(this)) active.Add(this);
			if ((fromMode || fromToMode) && !started)
			{
				Prepare();
				Apply(0.0);
			}
			return this;
		}

		/// <summary>Starts after the delay; a negative delay starts that far into the tween.</summary>
		public Tween Play(float delay)
		{
			if (delay < 0) elapsed = -delay;
			else Delay = delay;
			return Play();
		}

		public Tween Start() { return Play(); }
		public void Pause() { IsPaused = true; }
		public void Resume() { IsPaused = false; }

		public void Stop()
		{
			lock (active) active.Remove(this);
		}

		public void Kill(bool complete = false)
		{
			bool wasActive;
			lock (active) wasActive = active.Remove(this);
			if (token != null) token.CancellationEvent -= OnCancelled;
			if (complete && wasActive)
			{
				if (!started) Begin();
				elapsed = Duration;
				Apply(1.0);
				Finish();
			}
			else completion?.TrySetResult(false);
		}

		public Task WhenComplete()
		{
			if (completion == null) completion = new TaskCompletionSource<bool>();
			return completion.Task;
		}

		private void OnCancelled(object sender, TweenCancellationEventArgs e) { Kill(e.Complete); }

		internal static void UpdateAll(float dtMs)
		{
			Tween[] snapshot;
			lock (active) snapshot = active.ToArray();
			foreach (var t in snapshot)
			{
				if (!t.IsPaused) t.Update(dtMs);
			}
		}

		private void Update(float dtMs)
		{
			lock (active) if (!active.Contains(this)) return;
			if (Delay > 0)
			{
				Delay -= dtMs;
				if (Delay > 0) return;
				dtMs = -Delay;
				Delay = 0;
			}
			if (!started) Begin();
			elapsed += dtMs;
			double ratio = Duration <= 0 ? 1.0 : System.Math.Min(1.0, elapsed / Duration);
			Apply(ratio);
			properties.OnUpdate?.Invoke(properties.OnUpdateParam ?? Target);
			if (ratio < 1.0) return;
			if (properties.Repeat != 0 && (properties.Repeat < 0 || cycle < properties.Repeat))
			{
				cycle++;
				elapsed = 0;
				if (properties.Yoyo) reversed = !reversed;
				return;
			}
			lock (active) active.Remove(this);
			Finish();
		}

		internal event Action<Tween> Finished;

		private void Finish()
		{
			if (token != null) token.CancellationEvent -= OnCancelled;
			properties.OnComplete?.Invoke(properties.OnCompleteParam ?? Target);
			Finished?.Invoke(this);
			completion?.TrySetResult(true);
		}

		private void Begin()
		{
			started = true;
			Prepare();
			properties.OnStart?.Invoke(properties.OnStartParam ?? Target);
		}

		private bool prepared;

		private void Prepare()
		{
			if (prepared) return;
			prepared = true;
			if (Target != null)
			{
				if (fromToMode)
				{
					Capture(properties.FromValues, true);
					Capture(properties.ToValues, false);
				}
				else if (fromMode)
				{
					Capture(properties.ToValues ?? properties.FromValues, true);
				}
				else
				{
					if (properties.FromValues != null) Capture(properties.FromValues, true);
					Capture(properties.ToValues, false);
				}
			}
		}

		/// <summary>Adds or completes a channel per named value: isFrom sets the start value, otherwise the end value.</summary>
		private void Capture(object values, bool isFrom)
		{
			if (values == null) return;
			if (IsNumber(values.GetType()))
			{
				foreach (var name in new[] { "Position", "Value" })
				{
					if (FindMember(name) is Channel ch) { SetEnd(ch, values, isFrom); return; }
				}
				return;
			}
			foreach (var p in values.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
			{
				if (p.GetIndexParameters().Length == 0) Add(p.Name, p.GetValue(values), isFrom);
			}
			foreach (var f in values.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)) Add(f.Name, f.GetValue(values), isFrom);
		}

		private void Add(string name, object value, bool isFrom)
		{
			var ch = FindMember(name);
			if (ch != null) SetEnd(ch, value, isFrom);
		}

		private readonly Dictionary<string, Channel> byName = new Dictionary<string, Channel>();

		private Channel FindMember(string name)
		{
			if (byName.TryGetValue(name, out var existing)) return existing;
			var type = Target.GetType();
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			Channel ch = null;
			var prop = type.GetProperty(name, flags);
			if (prop != null && prop.CanRead && prop.CanWrite && prop.GetIndexParameters().Length == 0)
				ch = new Channel { Type = prop.PropertyType, Get = () => prop.GetValue(Target), Set = v => prop.SetValue(Target, v) };
			else if (type.GetField(name, flags) is FieldInfo field)
				ch = new Channel { Type = field.FieldType, Get = () => field.GetValue(Target), Set = v => field.SetValue(Target, v) };
			if (ch == null) return null;
			var current = ch.Get();
			ch.FromValue = ch.ToValue = current;
			if (IsNumber(ch.Type)) ch.From = ch.To = Convert.ToDouble(current);
			byName[name] = ch;
			channels.Add(ch);
			return ch;
		}

		private static void SetEnd(Channel ch, object value, bool isFrom)
		{
			if (isFrom)
			{
				ch.FromValue = value;
				if (IsNumber(ch.Type) && value != null) ch.From = Convert.ToDouble(value);
			}
			else
			{
				ch.ToValue = value;
				if (IsNumber(ch.Type) && value != null) ch.To = Convert.ToDouble(value);
			}
		}

		private static bool IsNumber(Type t)
		{
			return t == typeof(float) || t == typeof(double) || t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(byte) || t == typeof(uint) || t == typeof(decimal);
		}

		private void Apply(double ratio)
		{
			if (Target == null) return;
			var ease = properties.Ease ?? Easing.Linear.EaseNone;
			double r = reversed ? 1.0 - ratio : ratio;
			foreach (var ch in channels)
			{
				if (IsNumber(ch.Type))
				{
					double v = Duration <= 0 ? ch.From + (ch.To - ch.From) * r : ease(r * Duration, ch.From, ch.To - ch.From, Duration);
					ch.Set(Convert.ChangeType(ch.Type == typeof(float) || ch.Type == typeof(double) || ch.Type == typeof(decimal) ? v : System.Math.Round(v), ch.Type));
				}
				else
				{
					ch.Set(r >= 1.0 ? ch.ToValue : ch.FromValue);
				}
			}
		}
	}
}
