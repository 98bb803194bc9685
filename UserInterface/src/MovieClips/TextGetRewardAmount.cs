/*
 * Reward amount text field that adds nothing to UITextField.
 */
namespace UserInterface.MovieClips
{
    public class TextGetRewardAmount : UserInterface.Components.UITextField
    {
    }
}
