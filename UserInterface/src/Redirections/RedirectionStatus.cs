/*
 * Defines a redirection status and the options for an unhandled redirection.
 */
namespace UserInterface.Redirections
{
    public enum RedirectionStatus
    {
        Forwarded,
        Completed
    }

    public enum UnhandledRedirection
    {
        Popping,
        Blocking,
    }
}
