/*
 * Returns the colour of the first entry whose key appears, ignoring case, inside the tile tag;
 * First throws if no key does.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using Color = Ixtarex.Engine.Color;

namespace Game.Characters.Animators.Randall
{
	public class ColorByTileTagDictionary
	{
		public Dictionary<string, Color> Dictionary { get; set; }

		public Color GetColorByTileTag(string tileTag)
		{
			var keyValuePair = Dictionary.First(arg => tileTag.ToLower().Contains(arg.Key.ToLower()));
			return keyValuePair.Value;
		}
	}
}
