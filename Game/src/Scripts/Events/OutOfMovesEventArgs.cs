/*
 * Plain data, not an EventArgs subclass: the move purchase count so far plus callbacks for buying,
 * leaving, closing and closing the booster reminder.
 */
using System;

namespace Game.Scripts.Events
{
    public class OutOfMovesEventArgs
    {
        public int MovePurchaseCounter { get; set; }

        public Action OnBuy { get; set; }

        public Action OnLeave { get; set; }

        public Action OnClose { get; set; }

        public Action<BoosterReminderEventArgs> OnBoosterReminderClosed { get; set; }
    }
}
