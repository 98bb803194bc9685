// Stand-in for the Ixtarex build version record (engine library absent).
using Newtonsoft.Json.Linq;

namespace Ixtarex.Util
{
	public class GitVersion
	{
		readonly JObject info;

		public GitVersion(string json)
		{
			info = string.IsNullOrWhiteSpace(json) ? new JObject() : JObject.Parse(json);
		}

		public override string ToString() => info.ToString(Newtonsoft.Json.Formatting.None);
	}
}
