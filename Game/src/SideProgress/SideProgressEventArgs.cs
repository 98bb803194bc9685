/*
 * Carries a SideProgressEvent as event data; the constructor stores the value without any null
 * check.
 */
using Game.SocialEvents;
using Ixtarex.Util;
using System;

namespace Game.SideProgress
{
    public class SideProgressEventArgs : EventArgs
    {
        public SideProgressEvent Event { get; }

        public SideProgressEventArgs(SideProgressEvent @event)
        {
            Event = @event;
        }
    }
}
