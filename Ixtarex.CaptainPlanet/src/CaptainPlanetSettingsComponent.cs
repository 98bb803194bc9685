/*
 * Holds per-project settings for the CaptainPlanet system as editor-visible properties grouped by
 * Category. Only AccessTokenScope acts on assignment: it forwards the new value to the
 * CaptainPlanet system when the application has one. The other properties are plain stored values
 * with defaults.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Ixtarex.Engine;
using Ixtarex.Util;


namespace Ixtarex.CaptainPlanet
{
	[Component("CaptainPlanet/CaptainPlanetSettingsComponent", true)]
	public class CaptainPlanetSettingsComponent : Ixtarex.Engine.Component
	{
		// Gaia
		[Category("Gaia"), AllowNull(false)]
		public string AccessTokenScope
		{
			get => accessTokenScope;
			// If no CaptainPlanet system is registered, the value is only stored. The default
			// "auth" is not forwarded anywhere until this setter runs.
			set
			{
				accessTokenScope = value;
				GameApplication.Instance.GetSystem<CaptainPlanet>()
					?.Gaia_SetAccessTokenScope(accessTokenScope);
			}
		}
		private string accessTokenScope = "auth";
		
		// CRM
		[Category("CRM"), AllowNull(false)] public string FakeBillingFilename { get; set; } = "Config/FakeIOSBillingData_CRM.json";

		// GlotV3
		[Category("GLOTv3"), AllowNull(false)] public string EventsJson_iOS_Filename { get; set; } = "Config/EventsJson.glotevents";
		[Category("GLOTv3"), AllowNull(false)] public string EventsJson_Android_Filename { get; set; } = "Config/EventsJson_android.glotevents";
		[Category("GLOTv3"), AllowNull(false)] public string EventsJson_UWP_Filename { get; set; } = "Config/EventsJson_uwp.glotevents";

		/// <summary>
		/// Returns the Android file name on every platform. The iOS and UWP names are not read by
		/// this property.
		/// </summary>
		public string EventsJsonFilename => EventsJson_Android_Filename;

		// GameOptions
		[Category("GameOptions2"), AllowNull(false)]
		public List<string> IntOptionNames { get; set; } = new List<string>();

		[Category("GameOptions2"), AllowNull(false)]
		public List<string> FloatOptionNames { get; set; } = new List<string>();
		
		[Category("GameOptions2"), AllowNull(false)]
		public List<string> BoolOptionNames { get; set; } = new List<string>();
		
		[Category("GameOptions2"), AllowNull(false)]
		public List<string> StringOptionNames { get; set; } = new List<string>();

		// AdsManager_Unity
		[Category("AdsManager_Unity")] public string Unity_iOS_AppId { get; set; } = "";
		[Category("AdsManager_Unity")] public string Unity_Android_AppId { get; set; } = "";

		// AdsManager_Vungle
		[Category("AdsManager_Vungle")] public string Vungle_iOS_AppId { get; set; } = "";
		[Category("AdsManager_Vungle")] public string Vungle_Android_AppId { get; set; } = "";
		[Category("AdsManager_Vungle")] public string Vungle_Windows_AppId { get; set; } = "";

		// Admanager_AdMob
		[Category("AdsManager_AdMob")] public string AdMob_iOS_AppId { get; set; } = "";

		// Admanager_IronSource
		[Category("AdsManager_IronSource")] public string IronSource_iOS_AppId { get; set; } = "";
		[Category("AdsManager_IronSource")] public string IronSource_Android_AppId { get; set; } = "";
	}
}
