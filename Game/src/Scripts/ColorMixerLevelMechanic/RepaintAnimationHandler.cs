/*
 * Plays embedded animators and particle systems together, then stops them after AnimationDuration
 * through a DelayedAction added to the same game object. IsPlaying stops a repeat play or stop
 * from running twice, and OnStart forces everything stopped.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Scripts.ColorMixerLevelMechanic
{
	[Component( "Scripts/LevelMechanics/ColorMixer/AnimationHandlers/RepaintAnimatorHandler" )]
	public class RepaintAnimationHandler : AnimationHandler
	{
		[ShowInEditor]
		public List<EmbeddedAnimatorComponent> ParticleSystemAnimators { get; set; }

		[ShowInEditor]
		public List<ParticleSystemComponent> ParticleSystems { get; set; }

		public Time AnimationDuration { get; set; }

		public override void OnStart() => ForceStopAnimations();

		public override void PlayAnimations()
		{
			if ( !IsPlaying )
			{
				ForcePlayAnimations();
			}
		}

		public override void StopAnimations()
		{
			if ( IsPlaying )
			{
				ForceStopAnimations();
			}
		}

		private void ForcePlayAnimations()
		{
			IsPlaying = true;

			ParticleSystemAnimators.ForEach( PlayAnimator );
			ParticleSystems.ForEach( PlayParticleSystem );

			ScheduleStopAnimations();
		}

		private void ForceStopAnimations()
		{
			IsPlaying = false;
			ParticleSystemAnimators.ForEach( StopAnimator );
			ParticleSystems.ForEach( StopParticleSystem );

			// Clearing pending stops keeps an older schedule from cutting a later play short.
			RemoveAllScheduledStopAnimations();
		}

		/// <summary>
		/// Matches by delegate equality with this instance's StopAnimations, so delayed actions
		/// that call anything else stay.
		/// </summary>
		private void RemoveAllScheduledStopAnimations() => GetComponents<DelayedAction>()
			.Where( e => e.Action == StopAnimations )
			.ForEach( e => GameObject.RemoveComponent( e ) );

		private void ScheduleStopAnimations() => DelayedAction.AddComponent( GameObject, AnimationDuration, StopAnimations, false );
	}
}
