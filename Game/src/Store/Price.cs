using Game.DataTables;
using Ixtarex.Util;

namespace Game.Store
{
    /// <summary>
    /// Item price
    /// </summary>
    public class Price
    {
        /// <summary>
        /// Currency
        /// See also <see cref="CurrencyType"/>
        /// </summary>
        public CurrencyType Currency { get; }

        /// <summary>
        /// Amount
        /// </summary>
        public Pint Amount { get; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public Price()
        {
            // With Invalid currency and an amount this large, an item without price data is not
            // treated as affordable or free.
            Currency = CurrencyType.Invalid;
            Amount = 999999;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="currency">Currency</param>
        /// <param name="amount">Amount</param>
        public Price(CurrencyType currency, int amount)
        {
            Currency = currency;
            Amount = amount;
        }
    }
}
