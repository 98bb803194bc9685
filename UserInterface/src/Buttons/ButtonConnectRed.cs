/*
 * UIButton that, when constructed, shows one platform icon and sets the localized connect label,
 * depending on the current platform.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Buttons
{
	public class ButtonConnectRed : global::UserInterface.Components.UIButton
	{
		public MovieClip iconGoogle;

		public MovieClip iconMicrosoft;

		public ButtonConnectRed()
		{
			this.UpdateType();
		}

		public void UpdateType()
		{
			// Both icons are hidden first, so calling this again never leaves the other platform's
			// icon visible.
			this.iconGoogle.Visible = (this.iconMicrosoft.Visible = false);
			PlatformInfo.PlatformType currentPlatform = PlatformInfo.CurrentPlatform;
			if (currentPlatform == PlatformInfo.PlatformType.Android)
			{
				this.iconGoogle.Visible = true;
				this.Label = Root.Instance.Localization.FormatString("UI.SplashConnectButton");
				return;
			}
			// On any platform other than Android or Win32, both icons stay hidden and the label is
			// left as it was.
			if (currentPlatform != PlatformInfo.PlatformType.Win32)
			{
				return;
			}
			this.iconMicrosoft.Visible = true;
			this.Label = Root.Instance.Localization.FormatString("UI.SplashConnectButton");
		}

		public enum ButtonConnectType
		{
			Google,
			Microsoft
		}
	}
}
