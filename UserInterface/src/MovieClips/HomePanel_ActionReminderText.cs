/*
 * An empty text field type with no members of its own.
 */
using Ixtarex.Aspects;
using UserInterface.Components;

namespace UserInterface.MovieClips {
    public class HomePanel_ActionReminderText : UITextField {

    }
}
