/*
 * Holds the settings for one flyer flight. Init fills in a default interpolation curve and a new
 * direction container when either is absent. The copy constructor copies each property directly,
 * so a copy refers to the same direction container and the same callbacks as the source.
 */
using System;
using Game.Flyer;
using Ixtarex.Engine;

namespace Game.Animation.FlyerAnimator
{
	public class FlyerParameters
	{
		public string FlyerTemplateName { get; set; }
		public Vector3 StartWorldPosition { get; set; }
		public FlyerPosition EndWorldPosition { get; set; }
		public Time FlyDuration { get; set; }
		public Action OnClipEnd { get; set; }
		public Action<GameObject> FlyerModifier { get; set; }
		public Curve FallbackInterpolate { get; set; }
		public AnimationPathDirectionByNameContainer AnimationPathDirectionByNameContainer { get; set; }
		public bool UseCurve { get; set; }
		public Vector3 ApexPositionOffset { get; set; }
		public Time OutroTime { get; set; }

		public void Init()
		{
			if (FallbackInterpolate == null)
			{
				// Two Catmull-Rom keys at (0,0) and (1,1) map normalized time from start to end.
				Curve fallbackCurve = new Curve()
				{
					{ Vector2.Zero, CurveInterpolation.CatmullRom },
					{ Vector2.One, CurveInterpolation.CatmullRom },
				};
				FallbackInterpolate = fallbackCurve;
			}
			if (AnimationPathDirectionByNameContainer == null)
			{
				// A container supplied by the caller, or carried over by the copy constructor,
				// lets many flyers share one direction cache. Otherwise each parameter set gets
				// its own.
				AnimationPathDirectionByNameContainer = new AnimationPathDirectionByNameContainer();
			}
		}

		public FlyerParameters()
		{
		}

		public FlyerParameters(FlyerParameters flyerParameters)
		{
			FlyerTemplateName = flyerParameters.FlyerTemplateName;
			StartWorldPosition = flyerParameters.StartWorldPosition;
			EndWorldPosition = flyerParameters.EndWorldPosition;
			FlyDuration = flyerParameters.FlyDuration;
			OnClipEnd = flyerParameters.OnClipEnd;
			FlyerModifier = flyerParameters.FlyerModifier;
			FallbackInterpolate = flyerParameters.FallbackInterpolate;
			AnimationPathDirectionByNameContainer = flyerParameters.AnimationPathDirectionByNameContainer;
			UseCurve = flyerParameters.UseCurve;
			ApexPositionOffset = flyerParameters.ApexPositionOffset;
			OutroTime = flyerParameters.OutroTime;
		}
	}
}
