/*
 * Holds shared read-only values: two character id strings, a default Vector3 position and a float.
 */
using Game;
using Ixtarex.Engine;

namespace UserInterface
{
	public static class UIConstants
	{
		public const string kTutorialCharacter = "C_Merlin";
		public const string kFirstCharacter = "C_Mickey";

		public static readonly Vector3 defaultBdaePos = new Vector3(10000, 10000, 10000);

		public const float characterCameraY = 6;
	}
}
