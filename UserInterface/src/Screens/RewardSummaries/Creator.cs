/*
 * Base for the factories in this namespace: it keeps the Data passed to the constructor and leaves
 * Create to subclasses.
 */
namespace UserInterface.Screens.RewardSummaries
{
    public abstract class Creator<T>
    {
        protected readonly Data data;

        public abstract T Create();

        public Creator(Data data)
        {
            this.data = data;
        }
    }
}
