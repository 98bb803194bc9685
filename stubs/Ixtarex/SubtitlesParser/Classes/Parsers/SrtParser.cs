// Stand-in for the open-source subtitle parser's SRT reader (not on the package feed), written from the SRT format.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace SubtitlesParser.Classes.Parsers
{
	public class SrtParser
	{
		static readonly Regex TimeLine = new Regex(@"^\s*(\d+):(\d{1,2}):(\d{1,2})[,.](\d{1,3})\s*-->\s*(\d+):(\d{1,2}):(\d{1,2})[,.](\d{1,3})", RegexOptions.CultureInvariant);

		public List<SubtitleItem> ParseStream(Stream stream, Encoding encoding)
		{
			// Unlike the SubtitlesParser library, which rejects a stream that cannot seek and
			// rewinds it to position 0 before reading, this stub accepts any readable stream and
			// reads from its current position.
			if (stream == null || !stream.CanRead)
				throw new ArgumentException("Stream must be readable", nameof(stream));

			var items = new List<SubtitleItem>();
			SubtitleItem current = null;
			var lines = new List<string>();
			using (var reader = new StreamReader(stream, encoding, true, 4096, true))
			{
				string read;
				while ((read = reader.ReadLine()) != null)
					lines.Add(read);
			}

			for (int i = 0; i < lines.Count; i++)
			{
				var line = lines[i];
				var match = TimeLine.Match(line);
				if (match.Success)
				{
					current = new SubtitleItem { StartTime = ToMilliseconds(match, 1), EndTime = ToMilliseconds(match, 5) };
					items.Add(current);
				}
				else if (string.IsNullOrWhiteSpace(line))
				{
					current = null;
				}
				else if (current != null && !(IsIndex(line) && i + 1 < lines.Count && TimeLine.IsMatch(lines[i + 1])))
				{
					current.Lines.Add(line.TrimEnd());
				}
			}

			if (items.Count == 0)
				throw new FormatException("Stream is not in a valid SRT format");
			return items;
		}

		static bool IsIndex(string line)
		{
			line = line.Trim();
			if (line.Length == 0) return false;
			foreach (var c in line)
				if (c < '0' || c > '9') return false;
			return true;
		}

		static int ToMilliseconds(Match match, int group)
		{
			int Part(int i) => int.Parse(match.Groups[group + i].Value, CultureInfo.InvariantCulture);
			var fraction = match.Groups[group + 3].Value.PadRight(3, '0');
			return ((Part(0) * 60 + Part(1)) * 60 + Part(2)) * 1000 + int.Parse(fraction, CultureInfo.InvariantCulture);
		}
	}
}
