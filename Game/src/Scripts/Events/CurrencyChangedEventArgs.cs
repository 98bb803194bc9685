/*
 * Event data carrying a currency and an amount, passed with currency-change notifications.
 */
using System;
using Game.Components;

namespace Game.Scripts.Events
{
    public class CurrencyChangedEventArgs : EventArgs, ICurrencyChangedEventArgs
    {
        public Currency Currency { get; set; }
        public int Amount { get; set; }
    }
    
}
