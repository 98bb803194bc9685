/*
 * Holds a replaceable EventMainHeader and a method to refresh it.
 */
namespace UserInterface.MovieClips
{
    public interface IEventMainHeaderUpdater
    {
        EventMainHeader header { get; set; }
        void UpdateHeader();
    }
}
