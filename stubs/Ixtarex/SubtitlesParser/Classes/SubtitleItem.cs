// Stand-in for the open-source subtitle parser's item class (not on the package feed).
using System.Collections.Generic;

namespace SubtitlesParser.Classes
{
	public class SubtitleItem
	{
		public int StartTime { get; set; }
		public int EndTime { get; set; }
		public List<string> Lines { get; set; } = new List<string>();

		public override string ToString() => $"{StartTime} --> {EndTime}: {string.Join(" / ", Lines)}";
	}
}
