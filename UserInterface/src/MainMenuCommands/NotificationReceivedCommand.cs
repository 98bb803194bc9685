/*
 * Declares an empty class with no members or behavior.
 */
namespace UserInterface.MainMenuCommands
{
    public class NotificationReceivedCommand
    {
    }
}
