/*
 * Empty subclass of UIButton; adds no members and inherits all behavior.
 */
namespace UserInterface.Buttons
{
	public class ButtonGreen558x199 : global::UserInterface.Components.UIButton
	{
	}
}
