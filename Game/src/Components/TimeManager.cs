/*
 * Supplies device UTC, local and server-adjusted time, plus remaining and elapsed spans that never
 * go negative. Server time is the device UTC shifted by the online component's offset. The
 * one-argument helpers measure against device UTC, and the Server variants measure against
 * ServerNow.
 */
using System;
using Ixtarex.Engine;
using Ixtarex.Aspects;
using Game.Scripts.Events;
using Game.Online;
using Game.Tutorials;
using System.Runtime.CompilerServices;

namespace Game.Components
{
    [Component("TimeManager",true)]
    [FastAccess]
    public class TimeManager : Component
    {
        public DateTimeOffset Now => DateTimeOffset.UtcNow;
        public DateTimeOffset LocalNow => DateTimeOffset.Now;
        /// <summary>
        /// The offset is in seconds and is subtracted. For example, an offset of 30 puts ServerNow
        /// 30 s behind device UTC.
        /// </summary>
        public DateTimeOffset ServerNow => Now - TimeSpan.FromSeconds(EasyOnline.ServerTimeOffset);

        private EasyOnlineComponent EasyOnline => World.GetGlobalComponent<EasyOnlineComponent>();

        public DateTimeOffset GetTimeStamp()
        {
            return Now;
        }

        public DateTimeOffset GetServerTimeStamp()
        {
            // ServerTime is read as Unix seconds, so this value does not advance with the device
            // clock.
            return DateTimeOffset.FromUnixTimeSeconds(EasyOnline.ServerTime);
        }

        public DateTimeOffset GetTimeStampLocal()
        {
            return this.LocalNow;
        }
        
        public TimeSpan GetRemainingTime(DateTimeOffset endTime) => GetRemainingTime(endTime, Now);
        public TimeSpan GetRemainingServerTime(DateTimeOffset endTime) => GetRemainingTime(endTime, ServerNow);
        
        public TimeSpan GetElapsedTime(DateTimeOffset endTime) => GetElapsedTime(endTime, Now);
        public TimeSpan GetElapsedServerTime(DateTimeOffset endTime) => GetElapsedTime(endTime, ServerNow);

        /// <summary>
        /// The result is clamped at zero. For example, end 10:00 and current 10:05 gives -5 min,
        /// which becomes zero.
        /// </summary>
        public TimeSpan GetRemainingTime(DateTimeOffset endTime, DateTimeOffset currentTime)
        {
            var timeRemaining = endTime - currentTime;
            return Max(timeRemaining, TimeSpan.Zero);
        }
        
        /// <summary>
        /// Here endTime is the starting point. For example, end 10:00 and current 10:05 gives 5
        /// min, and a future endTime gives zero.
        /// </summary>
        public TimeSpan GetElapsedTime(DateTimeOffset endTime, DateTimeOffset currentTime)
        {
            var timeElapsed = currentTime - endTime;
            return Max(timeElapsed, TimeSpan.Zero);
        }

        private TimeSpan Max(TimeSpan left, TimeSpan right)
        {
            return left > right ? left : right;
        }
    }                                                      
}
