/*
 * Loads an SVG file through a native importer and turns each path of each shape into an
 * SvgComponent. The constructor creates the native loader and stores its pointer in self, and
 * every wrapper reads that pointer through INativeReference.Self. A reload reads the file text,
 * passes it to Init, then queries shape counts, path counts and points before calling Kill and
 * freeing the native string. Existing SvgComponents are reused in order, new game objects are
 * added when more paths appear, and any leftovers are destroyed. While active, the component also
 * reloads when the application reports a change to the same file.
 */
using Ixtarex.Templates;
using Ixtarex.Util;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	[Component("SvgLoaderComponent", false)]
	public class SvgLoaderComponent : Component, IDisposable, INativeReference
	{
		string svgFile;

		/// <summary>
		/// Pointer to the native loader; zero means it was never set or has already been destroyed.
		/// </summary>
		[TemplateIgnore(true)]
		private IntPtr self;
		private bool disposed;
		/// <summary>
		/// Decides whether CloseHandle calls the native destructor.
		/// </summary>
		private bool autoDestroy = true;

		[DllImport(NativeSvgImporter.DllName, EntryPoint = "SvgLoaderComponent_Destruct", CallingConvention = CallingConvention.Cdecl)]
		private static extern void SvgLoaderComponent_Destruct(IntPtr self);

		[DllImport(NativeSvgImporter.DllName, EntryPoint = "SvgLoaderComponent_Construct", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr SvgLoaderComponent_Construct();

		[DllImport(NativeSvgImporter.DllName, EntryPoint = "SvgLoaderComponent_Init", CallingConvention = CallingConvention.Cdecl)]
		private static extern void SvgLoaderComponent_Init(IntPtr self, IntPtr xmlData);

		[DllImport(NativeSvgImporter.DllName, EntryPoint = "SvgLoaderComponent_Kill", CallingConvention = CallingConvention.Cdecl)]
		private static extern void SvgLoaderComponent_Kill(IntPtr self);

		[DllImport(NativeSvgImporter.DllName, EntryPoint = "SvgLoaderComponent_GetShapeCount", CallingConvention = CallingConvention.Cdecl)]
		private static extern int SvgLoaderComponent_GetShapeCount(IntPtr self);

		[DllImport(NativeSvgImporter.DllName, EntryPoint = "SvgLoaderComponent_GetPathCount", CallingConvention = CallingConvention.Cdecl)]
		private static extern int SvgLoaderComponent_GetPathCount(IntPtr self, int shapeIdx);

		[DllImport(NativeSvgImporter.DllName, EntryPoint = "SvgLoaderComponent_IsNotClosed", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool SvgLoaderComponent_IsNotClosed(IntPtr self, int shapeIdx);

		[DllImport(NativeSvgImporter.DllName, EntryPoint = "SvgLoaderComponent_GetPoints", CallingConvention = CallingConvention.Cdecl)]
		private static extern int SvgLoaderComponent_GetPoints(IntPtr self, int shapeIdx, int pathIdx, IntPtr o_points, int maxPoints);

		public event Action OnSvgReloaded;

		protected event Action Disposing;

		[FileName("All", "*.svg")]
		public string SvgFile 
		{
			get => svgFile;
			set
			{
				// Assigning reloads immediately, even when the value is unchanged.
				svgFile = value;
				ReloadSVG();
			}
		}

		public SvgLoaderComponent()
		{
			ConstructNative();
		}

		public override void OnActivate()
		{
			// Paired with the removal in OnDeactivate, so only active components react to file
			// changes.
			GameApplication.Instance.DataChanged += Instance_DataChanged;
		}
		public override void OnDeactivate()
		{
			GameApplication.Instance.DataChanged -= Instance_DataChanged;
		}
		private void Instance_DataChanged(object sender, GameApplication.DataChangedEventArgs e)
		{
			// This is a plain string comparison, so the event path must match SvgFile exactly as
			// stored.
			if (e.FilePath == SvgFile)
			{
				ReloadSVG();
			}
		}

		[Verb("Reload SVG file")]
		public unsafe void ReloadSVG()
		{
			string svgData;

			try
			{
				svgData = File.ReadAllText(GameApplication.GetAbsolutePath(SvgFile));
			}
			catch
			{
				// Any failure resolving or reading the file ends the reload: shapes stay as they
				// were and OnSvgReloaded is not raised.
				return;
			}

			int shapesCount = 0;
			// The snapshot is taken before any objects are added, so shapesCount indexes only the
			// pre-existing components, both for reuse and for the cleanup below.
			SvgComponent[] proceduralShapesArr = GameObject.AllComponents.OfType<SvgComponent>().ToArray();
			// Each path is limited to 512 points, and the count returned by GetPoints decides how
			// many are taken from the buffer.
			const int maxPoints = 512;
			var points = new Vector2[maxPoints];

			unsafe
			{
				var ptrXmlData = MoreMarshal.CreateNativeString(svgData);

				Init(ptrXmlData);
				
				int shapeCount = GetShapeCount();
				for (int i = 0; i < shapeCount; i++)
				{
					int pathCount = GetPathCount(i);
					for (int j = 0; j < pathCount; j++)
					{
						int numPoints = 0;

						// The buffer is pinned so it cannot move while native code fills it. It is
						// reused for every path, so each path's points are copied out with
						// Take/ToList before the next call.
						fixed (Vector2* p_points = &points[0])
                        {
							numPoints = GetPoints(i, j, (IntPtr)p_points, maxPoints);
                        }

						SvgComponent element = null;
						if (shapesCount < proceduralShapesArr.Length)
						{
							element = proceduralShapesArr[shapesCount];
							// The flag is queried by shape index i, so every path of one shape
							// gets the same value, and a reused element can go back to false.
							element.IsNotClosed = IsNotClosed(i);
						}
						else
						{
							// New objects are named by running index; open paths get a different
							// name and the open flag; reused objects take the current flag but
							// keep their earlier name.
							var obj = GameObject.AddGameObject(null, $"SvgObj#{shapesCount}");
							element = obj.AddComponent<SvgComponent>();
							if (IsNotClosed(i))
                            {
								element.IsNotClosed = true;
								obj.Name = $"ConveyorObj#{shapesCount}";
							}
						}
						element.ControlPoints = points.Take(numPoints).ToList();
						element.SetTemplateOverride(nameof(element.ControlPoints), true);
						shapesCount++;
					}
				}

				// Kill follows the last query and runs before the string passed to Init is
				// released.
				Kill();
				MoreMarshal.DestroyNativeString(ptrXmlData);
			}

			// Delete less shapes remaining after reload
			for (; shapesCount < proceduralShapesArr.Length; shapesCount++)
			{
				// With 5 existing components and 3 paths read, indices 3 and 4 have their game
				// objects destroyed.
				proceduralShapesArr[shapesCount].GameObject.Destroy();
			}

			OnSvgReloaded?.Invoke();
		}

		[TemplateIgnore(true)]
		IntPtr INativeReference.Self
		{
			get
			{
				// A cleared handle throws here, so any wrapper call after CloseHandle fails
				// instead of passing a zero pointer to native code.
				if (self == IntPtr.Zero)
				{
					throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
				}
				return self;
			}
		}

		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
			{
				// With autoDestroy false, the native object is left alone and the finalizer
				// warning never runs.
				GC.SuppressFinalize(this);
			}
		}

		private void CloseHandle()
		{
			// Zeroing self after the destructor makes repeated calls do nothing.
			if (self != IntPtr.Zero && autoDestroy)
			{
				SvgLoaderComponent_Destruct(self);
				self = IntPtr.Zero;
			}
		}

		void IDisposable.Dispose()
		{
			// Both Dispose entry points end here; the disposed flag lets Dispose2 act only once.
			Dispose2(true);
			GC.SuppressFinalize(this);
		}

		public void Dispose()
		{
			((IDisposable)this).Dispose();
		}

		protected virtual void Dispose2(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					// Disposing is raised only on explicit disposal, while the handle is closed in
					// either case.
					Disposing?.Invoke();
				}
				CloseHandle();
				disposed = true;
			}
		}

		~SvgLoaderComponent()
		{
			// The finalizer runs only when disposal was skipped, and it only writes a warning.
			Console.WriteLine("WARNING: Object of type SvgLoaderComponent was not disposed");
		}

		protected virtual void ConstructNative()
		{
			// Virtual so a derived class can supply its own native object and destroy mode.
			InitSelf(SvgLoaderComponent_Construct(), true);
		}

		public void Init(IntPtr xmlData)
		{
			SvgLoaderComponent_Init(((INativeReference)this).Self, xmlData);
		}

		public void Kill()
		{
			SvgLoaderComponent_Kill(((INativeReference)this).Self);
		}

		public int GetShapeCount()
		{
			return SvgLoaderComponent_GetShapeCount(((INativeReference)this).Self);
		}

		public int GetPathCount(int shapeIdx)
		{
			return SvgLoaderComponent_GetPathCount(((INativeReference)this).Self, shapeIdx);
		}

		public bool IsNotClosed(int shapeIdx)
		{
			return SvgLoaderComponent_IsNotClosed(((INativeReference)this).Self, shapeIdx);
		}

		/// <summary>
		/// o_points must have room for maxPoints Vector2 values.
		/// </summary>
		public int GetPoints(int shapeIdx, int pathIdx, IntPtr o_points, int maxPoints)
		{
			return SvgLoaderComponent_GetPoints(((INativeReference)this).Self, shapeIdx, pathIdx, o_points, maxPoints);
		}
	}

	internal static class NativeSvgImporter
	{
		public const string DllName = "NativeSvgImporter";
	}
}
