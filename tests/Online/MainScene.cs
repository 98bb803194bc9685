using System.Linq;
using Game.Narrative;
using Ixtarex.Engine;

namespace Tests.Online
{
	static class MainScene
	{
		// The main scene (absent) holds the narrative mode switched off until a story activates it; the main world
		// stand-in does not create it yet, and made on demand it would start switched on without a story.
		public static void AddNarrativeMode(World world)
		{
			if (!world.Root.AllComponents.OfType<NarrativeMode>().Any())
			{
				var holder = world.CreateObject(name: "NarrativeMode");
				holder.Enabled = false;
				holder.AddComponent<NarrativeMode>();
			}
		}
	}
}
