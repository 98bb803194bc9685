/*
 * Extends the engine's localization component with a fixed list of supported languages, a
 * plural-suffix helper, and font DLC checks. OnCreate sets the language list and finds a data
 * provider before the base setup runs, then records the resulting language as RequiredLanguage. It
 * then posts HandleFallbackLanguage to the world context to run later. That step switches to
 * English when the font DLC the required language needs is not mounted.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Game.Scripts;
using Game.Utils;
using Ixtarex.Engine;

namespace Game.Components 
{
    public class GameLocalizationComponent : LocalizationComponent
    {
        /// <summary>
        /// Holds the language chosen at creation, or the current language after
        /// ClearRequiredLanguage, even after a fallback has switched to English.
        /// </summary>
        public LanguageInfo RequiredLanguage { get; private set; }

        public bool GameLanguagePromptNeeded { get; set; }

        private TaskCompletionSource<LanguageInfo> requiredLanguagePromise = new TaskCompletionSource<LanguageInfo>();

        /// <summary>
        /// Traditional Chinese and Korean share one font DLC; languages not listed here need none.
        /// </summary>
        private static readonly IReadOnlyDictionary<LanguageInfo, string> languageFontDlcMapping = new Dictionary<LanguageInfo, string>
        {
            { LanguageInfo.Japanese, "font_ja" },
            { LanguageInfo.ChineseSimplifiedMandarin, "font_zh" },
            { LanguageInfo.ChineseTraditionalCantonese, "font_zt_ko" },
            { LanguageInfo.Korean, "font_zt_ko" },
            { LanguageInfo.Russian, "font_ru" }
        };

        /// <summary>
        /// Returns "Plural" or an empty string as a key suffix. For "en", "de", "it", "es" and
        /// exactly "pt", every amount other than 1 is plural: 0 gives "Plural". For other "pt"
        /// codes and "fr", only amounts above 1 are: 0 and 1 give empty. Any other language always
        /// gives empty.
        /// </summary>
        public string PluralSuffix(int amount)
        {
            string pluralSuffix = string.Empty;

            var language = Language.LanguageCode;

            // Makes -3 count like 3; int.MinValue makes Math.Abs throw OverflowException.
            amount = Math.Abs(amount); // inv. negative amount

            if (language.StartsWith("en")
                || language.StartsWith("de")
                || language.StartsWith("it")
                || language.StartsWith("es")
                || language == "pt")
            {
                if (amount != 1)
                {
                    pluralSuffix = "Plural";
                }
            }
            else if (language.StartsWith("pt")
                        || language.StartsWith("fr"))
            {
                if (amount > 1)
                {
                    pluralSuffix = "Plural";
                }
            }

            return pluralSuffix;
        }

        protected override void OnCreate()
        {
            // Must be set before base.OnCreate, which picks the active language.
            LanguageInfo.Languages = new List<LanguageInfo>()
            {
                LanguageInfo.English,
                LanguageInfo.French,
                LanguageInfo.German,
                LanguageInfo.Italian,
                LanguageInfo.Spanish,
                LanguageInfo.Japanese,
                LanguageInfo.Korean,
                LanguageInfo.ChineseSimplifiedMandarin,
                LanguageInfo.Russian,
                LanguageInfo.Turkish,
                LanguageInfo.ArabicModernStandard,
                LanguageInfo.Thai,
                LanguageInfo.Indonesian,
                LanguageInfo.Vietnamese,
                LanguageInfo.ChineseTraditionalCantonese,
                LanguageInfo.Dutch,
                LanguageInfo.BrazilianPortuguese
            };

            // Takes the world's provider first and falls back to one on this object only if that
            // is null.
            if (DataProvider == null)
                DataProvider = World.GetDataProvider();

            if (DataProvider == null)
                DataProvider = GetComponent<IDataProvider>();

            base.OnCreate();

            // Read after base.OnCreate, so these hold the language and prompt state the base setup
            // settled on.
            RequiredLanguage = Language;
            GameLanguagePromptNeeded = LanguagePromptNeeded;

            // Posted rather than called, so the DLC check runs after creation finishes.
            World.Context.Post(HandleFallbackLanguage);
        }

        public override void OnStop()
        {
            // Any code awaiting this promise ends with cancellation. TrySetCanceled does nothing
            // if it has already completed.
            requiredLanguagePromise.TrySetCanceled();
        }

        public void ClearRequiredLanguage()
        {
            RequiredLanguage = Language;
        }

        private void HandleFallbackLanguage()
        {
            var missingFontDlc = GetMissingFontDlc(RequiredLanguage);

            if (!string.IsNullOrEmpty(missingFontDlc))
            {
                var language = LanguageInfo.English;

                // Falls back to English, which has no font DLC.
                SetLanguage(language, false, false);
            }
        }

        /// <summary>
        /// Returns the DLC name only when the language needs a font DLC that is not mounted.
        /// Example: Korean gives "font_zt_ko" if unmounted and empty once mounted. Unmapped
        /// languages, and a DlcException during the check, also give empty.
        /// </summary>
        public string GetMissingFontDlc(LanguageInfo language)
        {
            var missingFontDlc = string.Empty;
            var fontDlc = GetFontDlc(language);

            if (!string.IsNullOrEmpty(fontDlc))
            {
                try
                {
                    var dlcMounted = DlcManager.Instance.IsDlcMounted(fontDlc);
                    if (!dlcMounted)
                    {
                        missingFontDlc = fontDlc;
                    }
                }
                catch (DlcManager.DlcException)
                {
                }
            }

            return missingFontDlc;
        }

        private string GetFontDlc(LanguageInfo language)
        {
            if (languageFontDlcMapping.TryGetValue(language, out var fontDlc))
            {
                return fontDlc;
            }

            return string.Empty;
        }
    }
}
