// Stand-in for the Ixtarex engine's PathsSettingsComponent (well-known data file paths; native engine library absent).
namespace Ixtarex.Engine
{
	public class PathsSettingsComponent : AbstractSettingsComponent
	{
		public static string GlueFilePath { get; set; } = "Config/Glue.json";
	}
}
