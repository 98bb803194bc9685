/*
 * Immutable pairing of a description text and a price, both set once in the constructor.
 */
using Game.Store;

namespace UserInterface
{
    public class NarrativeButton
    {
        public string Description { get; }
        public Price Price { get; }

        public NarrativeButton(string description, Price price)
        {
            Description = description;
            Price = price;
        }
    }
}
