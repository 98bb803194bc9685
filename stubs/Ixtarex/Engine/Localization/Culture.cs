// Stand-in for the Ixtarex engine's culture value (engine library absent).
using System.Globalization;

namespace Ixtarex.Engine
{
	public readonly struct Culture
	{
		public LanguageInfo Language { get; }
		public string CultureCode => Language?.LanguageCode;

		public Culture(LanguageInfo language) { Language = language ?? LanguageInfo.English; }
		public Culture(string languageCode) : this(LanguageInfo.FindLanguage(languageCode, LanguageInfo.English)) { }

		public CultureInfo CultureInfo
		{
			get
			{
				try { return CultureInfo.GetCultureInfo((Language ?? LanguageInfo.English).LanguageCode == "zt" ? "zh-TW" : (Language ?? LanguageInfo.English).LanguageCode); }
				catch (CultureNotFoundException) { return CultureInfo.InvariantCulture; }
			}
		}

		public override string ToString() => Language?.LanguageCode;
	}
}
