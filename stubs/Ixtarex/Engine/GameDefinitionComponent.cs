// Stand-in for the Ixtarex engine's game definition components (native engine library absent).
using System.Collections.Generic;

namespace Ixtarex.Engine
{
	public class GameDefinitionComponent : Component
	{
		public string GameName { get; set; } = "";
		public string Version { get; set; } = "";
		public string Revision { get; set; } = "";
		public string GameCode { get; set; } = "";
		public string BundleId { get; set; } = "";
		public string DlcSlot { get; set; } = "";
		public string GameProfileSelector { get; set; } = "";
		public string ClientID { get; set; } = "";
		public string ClientID_GGI { get; set; } = "0";
		public string ClientID_PID { get; set; } = "";
		public string ClientID_Version { get; set; } = "";
		public bool UseObfuscatedFileSystem { get; set; }
		public string SplashScreenFilename { get; set; } = "";
		public float FramerateLimit { get; set; } = 60;
		public float EditorFramerateLimit { get; set; } = 60;
		public float LoadingFramerateLimit { get; set; } = 60;
		public float HeadlessFramerateLimit { get; set; } = 0;
		public int PhysicsMaxFramesPerUpdate { get; set; } = 4;
		public int PhysicsFramerate { get; set; } = 60;
	}

	public class LevelsComponent : Component
	{
		public List<string> Levels { get; set; } = new List<string>();
	}

	public interface IDefaultMaterialProvider
	{
	}

	public class DefaultMaterialComponent : Component, IDefaultMaterialProvider
	{
	}

	public class LevelArguments
	{
		public string Path { get; set; }

		public static LevelArguments FromFile(string path) => new LevelArguments { Path = path };
	}
}
