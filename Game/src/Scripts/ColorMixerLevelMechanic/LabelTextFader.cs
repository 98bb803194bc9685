/*
 * Fades a label's text and outline alpha toward a target byte, chosen by FadeIn, FadeOut or by
 * comparing the text with a trigger value. Setting a target enables the component. Each update
 * then steps the alpha by speed times frame milliseconds, clamps it between the two configured
 * alphas, and disables the component once it reaches the target.
 */
using Game.Labels;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using System.ComponentModel;

namespace Game.Scripts.ColorMixerLevelMechanic
{
	[Component( "Scripts/LabelTextFader" )]
	public class LabelTextFader : Component
	{
		public enum FadeState
		{
			Idle,
			FadeIn,
			FadeOut
		}

		[Expose, ShowInEditor, InspectorOrder( 1 )]
		public LabelText LabelText { get; set; }

		[Expose, Range( 0, 255 ), ShowInEditor, InspectorOrder( 2 )]
		public byte LabelTextFadeInAlpha { get; set; }

		[Expose, Range( 0, 255 ), ShowInEditor, InspectorOrder( 3 )]
		public byte LabelTextFadeOutAlpha { get; set; }

		[Expose, ShowInEditor, InspectorOrder( 4 )]
		public float LabelTextFadeSpeed { get; set; }

		[Expose, ShowInEditor, InspectorOrder( 5 )]
		public string LabelTextFadeTriggerValue { get; set; }

		[Expose, ShowInEditor, InspectorOrder( 6 )]
		public string LabelTextValue { get => LabelText?.Text; set { if ( LabelText != null ) { LabelText.Text = value.ToString(); UpdateTargetFadeAlpha(); } } }

		/// <summary>
		/// Derived only from the alphas, e.g. current 40 and target 200 gives FadeIn.
		/// </summary>
		[Browsable( true ), ShowInEditor, InspectorOrder( 7 )]
		public FadeState CurrentFadeState => LabelText != null && CurrentFadeAlpha != TargetFadeAlpha
			? CurrentFadeAlpha < TargetFadeAlpha ? FadeState.FadeIn : FadeState.FadeOut
			: FadeState.Idle;

		private byte CurrentFadeAlpha => LabelText.TextColor.A;

		private byte targetFadeAlpha;

		/// <summary>
		/// Every assignment re-enables updating, even when the target already equals the current
		/// alpha; that update then sees Idle and disables again.
		/// </summary>
		private byte TargetFadeAlpha { get => targetFadeAlpha; set { targetFadeAlpha = value; Enabled = true; } }

		/// <summary>
		/// The cast truncates, e.g. speed 0.5 over a 33 ms frame gives a step of 16.
		/// </summary>
		private byte FadeValue => (byte)(LabelTextFadeSpeed * World.DeltaTime.Milliseconds);

		[Verb, Exposed, EditByPopUp( "Fade In Label Text", PopUpStyle.label ), ShowInEditor, InspectorOrder( 8 )]
		public void FadeIn() => TargetFadeAlpha = LabelTextFadeInAlpha;

		[Verb, Exposed, EditByPopUp( "Fade Out Label Text", PopUpStyle.label ), ShowInEditor, InspectorOrder( 9 )]
		public void FadeOut() => TargetFadeAlpha = LabelTextFadeOutAlpha;

		[Exposed, EditByPopUp( "Update Target Fade Alpha", PopUpStyle.label ), ShowInEditor]
		public void UpdateTargetFadeAlpha() => TargetFadeAlpha = LabelTextValue == LabelTextFadeTriggerValue ? LabelTextFadeOutAlpha : LabelTextFadeInAlpha;

		public override void OnUpdate()
		{
			if ( CurrentFadeState == FadeState.Idle )
			{
				Enabled = false;
			}
			else
			{
				UpdateLabelTextAlpha();
			}
		}

		private void UpdateLabelTextAlpha()
		{
			var labelTextAlpha = GetLabelTextAlphaFaded();
			// The sum is an int, so 250 + 16 = 266 does not wrap before clamping to a fade-in
			// alpha of 255. Every target is one of these two bounds, so overshoot lands exactly on
			// it.
			var clampedLabelTextAlpha = (byte)GameMath.Clamp( labelTextAlpha, LabelTextFadeOutAlpha, LabelTextFadeInAlpha );
			LabelText.TextColor = LabelText.TextColor.WithA( clampedLabelTextAlpha );
			LabelText.OutlineColor = LabelText.OutlineColor.WithA( clampedLabelTextAlpha );
		}

		private int GetLabelTextAlphaFaded() => CurrentFadeState == FadeState.FadeIn ? CurrentFadeAlpha + FadeValue : CurrentFadeAlpha - FadeValue;
	}
}
