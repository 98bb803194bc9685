// Stand-in for the Ixtarex JSON helper (engine library absent).
using Newtonsoft.Json.Linq;

namespace Ixtarex.Util
{
	public static class Json
	{
		public static JObject LoadObject(string text) => string.IsNullOrWhiteSpace(text) ? null : JObject.Parse(text);
	}
}
