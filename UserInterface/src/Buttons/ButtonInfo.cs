/*
 * Empty subclass of UIButton; adds no members and inherits all behavior.
 */
namespace UserInterface.Buttons
{
	public class ButtonInfo : global::UserInterface.Components.UIButton
	{
	}
}
