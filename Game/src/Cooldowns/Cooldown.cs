/*
 * Models a cooldown as a start time plus a duration, with EndTime their sum. End pushes one signal
 * to every Ended subscriber, and only StartTime and Duration are serialized.
 */
using System;
using System.Reactive;
using System.Reactive.Subjects;

using Newtonsoft.Json;

using Ixtarex.Engine;

namespace Game.Cooldowns
{
	[JsonObject(MemberSerialization.OptIn)]
	public class Cooldown
	{
		[JsonProperty]
		public DateTimeOffset StartTime { get; private set; }

		public TimeSpan Duration { get; private set; }

		public DateTimeOffset EndTime => StartTime + Duration;

		public IObservable<Unit> Ended => ended;

		private readonly Subject<Unit> ended = new Subject<Unit>();

		[JsonProperty("Duration")]
		private int DurationSeconds
		{
			// The cast truncates, so a 90.7-second duration is saved as 90.
			get { return (int)Duration.TotalSeconds; }
			set { Duration = TimeSpan.FromSeconds(value); }
		}

		public Cooldown()
		{
		}

		public Cooldown(DateTimeOffset startTime, TimeSpan duration)
		{
			StartTime	= startTime;
			Duration	= duration;
		}

		public void End()
		{
			ended.OnNext(Unit.Default);
		}
	}
}
