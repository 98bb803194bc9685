/*
 * Debug-menu hooks for switching the game language at runtime. The choices come from the
 * localization formatter's supported languages, exposed as a dictionary mapping each code to
 * itself. The parameter attribute on SetLanguage names that dictionary property. The chosen code
 * is passed on to the localization component.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Localization
{
  public static class LanguageCheats
  {
    [Debug("Debug")]
    public static void SetLanguage([DebugMethodParam("LanguageCodesParam")] string languageCode)
    {
      LocalizationComponent localization = LanguageCheats.GetLocalization();
      // Does nothing when there is no application instance, no world or no localization component.
      localization?.SetLanguage(languageCode, false);
    }

    public static Dictionary<string, object> LanguageCodesParam => LanguageCheats.GetLanguageCodes()?.ToDictionary<string, string, object>(languageCode => languageCode, languageCode => languageCode);

    public static IEnumerable<string> GetLanguageCodes() => LanguageCheats.GetLocalizationFormatter().SupportedLanguages;

    private static LocalizationComponent GetLocalization() => LanguageCheats.World?.GetGlobalComponent<LocalizationComponent>();

    private static LocalizationFormatterComponent GetLocalizationFormatter() => LanguageCheats.World?.GetGlobalComponent<LocalizationFormatterComponent>();

    private static World World => GameApplication.Instance?.World;
  }
}
