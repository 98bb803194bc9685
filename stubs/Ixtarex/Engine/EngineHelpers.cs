// Stand-in for small Ixtarex engine helpers: type lookup, assertions, progress, paths, hashing, logging (native engine library absent).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	public static class TypeUtil
	{
		public static Type GetType(string typeName)
		{
			if (string.IsNullOrEmpty(typeName))
				return null;
			return Type.GetType(typeName) ?? AppDomain.CurrentDomain.GetAssemblies()
				.Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
		}
	}

	public class AssertException : Exception
	{
		public AssertException(string message) : base(message) { }
	}

	public class GraphicsException : Exception
	{
		public GraphicsException(string message) : base(message) { }
	}

	public static class Assert
	{
		public static void IsTrue(bool condition, string message, string category = null)
		{
			if (!condition)
				Ixtarex.Log.AddEntry(Ixtarex.Logs.LogLevel.Error, "Assertion failed: " + message, category);
		}
	}

	public static class ChildProgress
	{
		public static IProgress<float> FromParent(IProgress<float> parent, float offset, float scale)
		{
			return parent == null ? null : new Progress(parent, offset, scale);
		}

		private class Progress : IProgress<float>
		{
			private readonly IProgress<float> parent;
			private readonly float offset, scale;

			public Progress(IProgress<float> parent, float offset, float scale)
			{
				this.parent = parent;
				this.offset = offset;
				this.scale = scale;
			}

			public void Report(float value) => parent.Report(offset + value * scale);
		}
	}

	public static class NativeDebug
	{
		public static void Log(string message) => Ixtarex.Log.AddEntry(Ixtarex.Logs.LogLevel.Debug, message, "Native");
	}

	public static class MoreRuntime
	{
		public static IEqualityComparer<IntPtr> IntPtrEqualityComparer { get; } = EqualityComparer<IntPtr>.Default;
	}

	public struct HashSum
	{
		public HashSum(ulong value)
		{
			Value = value;
		}

		public ulong Value { get; }

		public static HashSum FromObject(object value)
		{
			var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(value?.ToString() ?? ""));
			return new HashSum(BitConverter.ToUInt64(bytes, 0));
		}
	}

	public static class MorePath
	{
		public static string AltDirectorySeparatorCharProperty() => Path.AltDirectorySeparatorChar.ToString();
		public static string DirectorySeparatorCharProperty() => Path.DirectorySeparatorChar.ToString();
	}

	public static class FileExtensions
	{
		public static FileStream FileStream(string path, FileMode mode) => new FileStream(path, mode);
	}

	public static class BakeableExtension
	{
		public static string GetBakedDataPath(object bakeable, string name) => System.IO.Path.Combine(GlfStream.CachePath, "Baked", name);
	}

	public static class CinematicConverter
	{
		public static PropertyReference CreatePropertyReferences(GameObject gameObject, string propertyPath)
		{
			if (gameObject == null || string.IsNullOrEmpty(propertyPath))
				return null;
			try
			{
				var reference = new PropertyReference(gameObject, propertyPath);
				return reference.Instance != null ? reference : null;
			}
			catch (Exception e) when (e is ArgumentException || e is InvalidOperationException || e is MissingMemberException || e is NullReferenceException)
			{
				return null;
			}
		}
	}
}
