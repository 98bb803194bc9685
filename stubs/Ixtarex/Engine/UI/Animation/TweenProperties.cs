// Stand-in for the Ixtarex engine's tween settings bag.
using System;

namespace Ixtarex.Engine.UI.Animation
{
	public class TweenProperties
	{
		public TweenProperties() { }

		public TweenProperties(object toValues, float delay = 0f, Tween.EaseDelegate ease = null)
		{
			ToValues = toValues;
			Delay = delay;
			Ease = ease;
		}

		public TweenProperties(object target, double duration, Tween.EaseDelegate easing = null) : this(target, (float)duration, easing) { }

		public TweenProperties(Tween.EaseDelegate tweenType, float reverseDelay = 0f)
		{
			Ease = tweenType;
			ReverseDelay = reverseDelay;
		}

		public object ToValues { get; set; }
		public object To { get { return ToValues; } set { ToValues = value; } }
		public object Values { get { return ToValues; } set { ToValues = value; } }
		public object FromValues { get; set; }
		public object From { get { return FromValues; } set { FromValues = value; } }
		public float Delay { get; set; }
		public Tween.EaseDelegate Ease { get; set; }
		public Tween.EaseDelegate Easing { get { return Ease; } set { Ease = value; } }
		public float ReverseDelay { get; set; }
		public Action<object> OnStart { get; set; }
		public object OnStartParam { get; set; }
		public Action<object> OnUpdate { get; set; }
		public object OnUpdateParam { get; set; }
		public Action<object> OnComplete { get; set; }
		public object OnCompleteParam { get; set; }
		public bool Yoyo { get; set; }
		public int Repeat { get; set; }

		internal TweenProperties Copy() { return (TweenProperties)MemberwiseClone(); }
	}
}
