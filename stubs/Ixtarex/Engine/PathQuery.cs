// Stand-in for the Ixtarex engine's PathQuery scene path matcher (native engine library absent).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Ixtarex.Engine
{
	public enum PathObjectType
	{
		Object,
		Component,
	}

	public class PathQuery
	{
		private readonly string[] segments;

		public PathQuery(string path)
		{
			segments = (path ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Where(s => s != ".").ToArray();
		}

		public bool IsSupported(PathObjectType from, PathObjectType to) => !segments.Contains("..") && (to != PathObjectType.Component || segments.Length > 0);

		private static bool Matches(string pattern, string name)
		{
			if (name == null)
				return false;
			if (!pattern.Contains('*'))
				return pattern == name;
			return Regex.IsMatch(name, "^" + Regex.Escape(pattern).Replace("\\*", ".*") + "$");
		}

		private static IEnumerable<GameObject> Walk(GameObject root, IEnumerable<string> path)
		{
			IEnumerable<GameObject> current = new[] { root };
			foreach (var segment in path)
			{
				var pattern = segment;
				current = current.SelectMany(o => o.Children.Where(c => Matches(pattern, c.Name))).ToList();
			}
			return current;
		}

		public IEnumerable<GameObject> FindObjects(GameObject root) => Walk(root, segments);

		public IEnumerable<Component> FindComponents(GameObject root)
		{
			var last = segments[segments.Length - 1];
			return Walk(root, segments.Take(segments.Length - 1))
				.SelectMany(o => o.Components.Where(c => Matches(last, c.Name) || Matches(last, c.GetType().Name)))
				.ToList();
		}
	}
}
