/*
 * Builds an Encouragement_Small, sets the given label ID on it and returns it as an
 * EncouragementText for callers.
 */
namespace UserInterface.MovieClips
{
    public class EncouragementTextFactory
    {
        public static EncouragementText CreateEncouragementText(string labelID, int level)
        {
            var encouragement = new Encouragement_Small();
            encouragement.SetLabelID(labelID);
            return encouragement;
        }
    }
}
