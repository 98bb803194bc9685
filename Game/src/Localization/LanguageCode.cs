/*
 * Maps "pt" and "br" to "pt-br"; any other code, null included, comes back unchanged.
 */
namespace Game.Localization
{
  public static class LanguageCode
  {
    public static string Fix(string languageCode)
    {
      switch (languageCode)
      {
        case "pt":
        case "br":
          return "pt-br";
        default:
          return languageCode;
      }
    }
  }
}
