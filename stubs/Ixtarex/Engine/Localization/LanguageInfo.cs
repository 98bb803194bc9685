// Stand-in for the Ixtarex engine's language table (engine library absent).
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine
{
	public class LanguageInfo
	{
		public string LanguageCode { get; }
		public string ExpandedLanguageCode {
			get {
				try { return CultureInfo.CreateSpecificCulture(LanguageCode == "zt" ? "zh-TW" : LanguageCode).Name; }
				catch (CultureNotFoundException) { return LanguageCode; }
			}
		}
		public string Name { get; }
		public int LanguageIndex { get; }
		public bool RightToLeft { get; }

		LanguageInfo(string code, string name, int index, bool rightToLeft = false)
		{
			LanguageCode = code;
			Name = name;
			LanguageIndex = index;
			RightToLeft = rightToLeft;
		}

		public static readonly LanguageInfo English = new LanguageInfo("en", "English", 0);
		public static readonly LanguageInfo French = new LanguageInfo("fr", "French", 1);
		public static readonly LanguageInfo German = new LanguageInfo("de", "German", 2);
		public static readonly LanguageInfo Italian = new LanguageInfo("it", "Italian", 3);
		public static readonly LanguageInfo Spanish = new LanguageInfo("es", "Spanish", 4);
		public static readonly LanguageInfo Japanese = new LanguageInfo("ja", "Japanese", 5);
		public static readonly LanguageInfo Korean = new LanguageInfo("ko", "Korean", 6);
		public static readonly LanguageInfo ChineseSimplifiedMandarin = new LanguageInfo("zh", "Chinese (Simplified)", 7);
		public static readonly LanguageInfo Portuguese = new LanguageInfo("pt", "Portuguese", 8);
		public static readonly LanguageInfo Russian = new LanguageInfo("ru", "Russian", 9);
		public static readonly LanguageInfo Turkish = new LanguageInfo("tr", "Turkish", 10);
		public static readonly LanguageInfo ArabicModernStandard = new LanguageInfo("ar", "Arabic", 11, true);
		public static readonly LanguageInfo Thai = new LanguageInfo("th", "Thai", 12);
		public static readonly LanguageInfo Indonesian = new LanguageInfo("id", "Indonesian", 13);
		public static readonly LanguageInfo Vietnamese = new LanguageInfo("vi", "Vietnamese", 14);
		public static readonly LanguageInfo ChineseTraditionalCantonese = new LanguageInfo("zt", "Chinese (Traditional)", 15);
		public static readonly LanguageInfo Dutch = new LanguageInfo("nl", "Dutch", 16);
		public static readonly LanguageInfo BrazilianPortuguese = new LanguageInfo("pt-BR", "Portuguese (Brazil)", 17);

		static readonly LanguageInfo[] all =
		{
			English, French, German, Italian, Spanish, Japanese, Korean, ChineseSimplifiedMandarin, Portuguese, Russian,
			Turkish, ArabicModernStandard, Thai, Indonesian, Vietnamese, ChineseTraditionalCantonese, Dutch, BrazilianPortuguese,
		};

		public static IList<LanguageInfo> Languages { get; set; } = all.ToList();

		public static LanguageInfo FindLanguage(string languageCode) => FindLanguage(languageCode, null);

		public static LanguageInfo FindLanguage(string languageCode, LanguageInfo fallback)
		{
			if (string.IsNullOrEmpty(languageCode))
				return fallback;
			return all.FirstOrDefault(l => string.Equals(l.LanguageCode, languageCode, StringComparison.OrdinalIgnoreCase)) ?? fallback;
		}

		public override string ToString() => LanguageCode;
	}
}
