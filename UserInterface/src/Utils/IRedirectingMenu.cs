/*
 * Lets a menu expose the Redirection it carries.
 */
using Ixtarex.Engine.UI.Controls;

namespace UserInterface.Utils
{
    public interface IRedirectingMenu
    {
        Redirections.Redirection Redirection { get; }
    }
}
