/*
 * UIButton whose label key starts as the connect text and can be switched between the connect and
 * disconnect keys.
 */
namespace UserInterface.Buttons
{
	public class ButtonConnectApple : global::UserInterface.Components.UIButton
	{
		public ButtonConnectApple()
		{
			this.SetConnectLabel();
		}

		public void SetDisconnectLabel()
		{
			this.LabelID = "UI.SettingsDisconnectButton";
		}

		public void SetConnectLabel()
		{
			this.LabelID = "UI.SplashConnectButtonApple";
		}
	}
}
