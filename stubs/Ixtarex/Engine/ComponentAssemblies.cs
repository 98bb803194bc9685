// Stand-in for the Ixtarex engine's ComponentAssemblies system (native engine library absent).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Ixtarex.Engine
{
	public class GameAssemblyInfo
	{
		public GameAssemblyInfo(Assembly assembly)
		{
			Assembly = assembly;
			Name = assembly.GetName().Name;
			DllName = Name + ".dll";
		}

		public Assembly Assembly { get; }
		public string Name { get; }
		public string DllName { get; }
	}

	public class ComponentAssemblies : ISystem
	{
		private static readonly string[] DefaultGameAssemblies = { "Ixtarex.CaptainPlanet", "Game", "UserInterface" };
		private static readonly string[] PluginAssemblies = { "Ixtarex.VSS", "Ixtarex.Firebase.App", "Ixtarex.Firebase.Crashlytics", "Ixtarex.Firebase.DynamicLinks" };

		[ThreadStatic]
		private static GameObject currentOwner;

		private static Assembly[] gameAssemblies;
		private static Type[] componentTypes;

		internal static GameObject CurrentOwner => currentOwner;

		public static IEnumerable<Assembly> GameAssemblies => gameAssemblies ??= LoadGameAssemblies();

		public static IEnumerable<GameAssemblyInfo> GameAssembliesInfo => GameAssemblies.Select(a => new GameAssemblyInfo(a)).ToArray();

		public static IEnumerable<Type> ComponentTypes => componentTypes ??= LoadComponentTypes();

		private static Assembly[] LoadGameAssemblies()
		{
			IEnumerable<string> names = DefaultGameAssemblies;
			var file = GameApplication.Instance?.Args?.GameAssembliesFile;
			if (!string.IsNullOrEmpty(file))
			{
				if (File.Exists(file))
					names = File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#"));
				else
					Ixtarex.Log.AddEntry(Ixtarex.Logs.LogLevel.Warning, $"Game assemblies file \"{file}\" not found.", "Engine");
			}
			var engine = typeof(ComponentAssemblies).Assembly;
			return names.Select(n => Path.GetFileNameWithoutExtension(n.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) ? n : n + ".dll"))
				.Select(TryLoad).Where(a => a != null && a != engine).Distinct().ToArray();
		}

		private static Assembly TryLoad(string name)
		{
			try
			{
				return Assembly.Load(new AssemblyName(name));
			}
			catch (Exception e) when (e is FileNotFoundException || e is FileLoadException || e is BadImageFormatException)
			{
				var file = Path.Combine(AppContext.BaseDirectory, name + ".dll");
				return e is FileNotFoundException && File.Exists(file) ? Assembly.LoadFrom(file) : null;
			}
		}

		private static Type[] LoadComponentTypes()
		{
			var assemblies = new List<Assembly> { typeof(ComponentAssemblies).Assembly };
			assemblies.AddRange(GameAssemblies);
			assemblies.AddRange(PluginAssemblies.Select(TryLoad).Where(a => a != null));
			return assemblies.Distinct().SelectMany(GetLoadableTypes)
				.Where(t => typeof(Component).IsAssignableFrom(t)).ToArray();
		}

		private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
		{
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				return e.Types.Where(t => t != null);
			}
		}

		public static Component CreateInstance(GameObject owner, Type type, bool headless, object[] args)
		{
			if (type == null)
				return null;
			if (headless)
			{
				var keep = type.GetCustomAttribute<KeepInHeadlessModeAttribute>(true);
				if (keep != null && !keep.Keep)
					return null;
			}
			var previous = currentOwner;
			currentOwner = owner;
			// A component the engine makes on its native node (an animator), made from a template, is made on none.
			if ((args == null || args.Length == 0) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null
				&& type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(IntPtr) }, null) != null)
				args = new object[] { IntPtr.Zero };
			try
			{
				return (Component)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance,
					null, args ?? Array.Empty<object>(), null);
			}
			catch (TargetInvocationException e) when (e.InnerException != null)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
			finally
			{
				currentOwner = previous;
			}
		}

		void ISystem.OnCreate()
		{
			gameAssemblies = null;
			componentTypes = LoadComponentTypes();
		}

		void ISystem.OnUpdate(double dt) { }

		void ISystem.OnDestroy() { }
	}
}
