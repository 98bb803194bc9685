/*
 * Empty subclass of UIButtonBuy; adds no members and inherits all behavior.
 */
namespace UserInterface.Buttons
{
	public class ButtonBuy738x199 : global::UserInterface.Components.UIButtonBuy
	{
	}
}
