/*
 * Empty subclass of UIButtonBuy; adds no members and inherits all behavior.
 */
namespace UserInterface.Buttons
{
	public class ButtonBuy558x152 : global::UserInterface.Components.UIButtonBuy
	{
	}
}
