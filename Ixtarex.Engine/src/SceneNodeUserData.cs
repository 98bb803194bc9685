/*
 * Wraps a native scene-node user-data object in a managed class. Each method and property reads
 * the native pointer through the INativeReference accessor, which throws once that pointer is
 * zero, and passes it to the matching Cdecl export of the native library. InitSelf records the
 * pointer and whether this wrapper owns it, and Dispose raises Disposing and then destroys only
 * owned pointers. The second part adds render-layer helpers. RenderLayers shows each layer as the
 * largest World.RenderLayer name at or below it plus a signed offset, and it turns a
 * comma-separated list of expressions back into layers.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	public partial class SceneNodeUserData : IDisposable, INativeReference
	{
		// Avoid seeing the self member in other places.
		[TemplateIgnore(true)]
		private IntPtr self;
		/// <summary>
		/// Set once Dispose2 has run, so later Dispose calls do nothing.
		/// </summary>
		private bool disposed;
		
		#region Wrappers
		/// <summary>
		/// Every export takes the native pointer as its first argument.
		/// </summary>
		[DllImport("nativeengine", EntryPoint="SceneNodeUserData_Destruct", CallingConvention = CallingConvention.Cdecl)]
		static extern void SceneNodeUserData_Destruct(IntPtr self);

		[DllImport("nativeengine", EntryPoint="SceneNodeUserData_Construct", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr SceneNodeUserData_Construct(IntPtr sceneNode);

		[DllImport("nativeengine", EntryPoint="SceneNodeUserData_Get", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr SceneNodeUserData_Get(IntPtr self);

		[DllImport("nativeengine", EntryPoint="SceneNodeUserData_GetLayerCount", CallingConvention = CallingConvention.Cdecl)]
		static extern int SceneNodeUserData_GetLayerCount(IntPtr self);

		[DllImport("nativeengine", EntryPoint="SceneNodeUserData_GetLayer", CallingConvention = CallingConvention.Cdecl)]
		static extern int SceneNodeUserData_GetLayer(IntPtr self, int layerIndex);

		/// <summary>
		/// Booleans cross the boundary as a single byte (U1), not as the default four-byte BOOL.
		/// </summary>
		[DllImport("nativeengine", EntryPoint="SceneNodeUserData_HasLayer", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool SceneNodeUserData_HasLayer(IntPtr self, int layer);

		[DllImport("nativeengine", EntryPoint="SceneNodeUserData_AddLayer", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool SceneNodeUserData_AddLayer(IntPtr self, int layer);

		[DllImport("nativeengine", EntryPoint="SceneNodeUserData_RemoveLayer", CallingConvention = CallingConvention.Cdecl)]
		static extern void SceneNodeUserData_RemoveLayer(IntPtr self, int layer);

		[DllImport("nativeengine", EntryPoint="SceneNodeUserData_SetLayer", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool SceneNodeUserData_SetLayer(IntPtr self, int layerIndex, int layer);

		[DllImport("nativeengine", EntryPoint="SceneNodeUserData_ClearLayers", CallingConvention = CallingConvention.Cdecl)]
		static extern void SceneNodeUserData_ClearLayers(IntPtr self);

		/// <summary>
		/// The second argument is a raw native handle, passed through without any INativeReference
		/// check.
		/// </summary>
		[DllImport("nativeengine", EntryPoint="SceneNodeUserData_CopyLayers", CallingConvention = CallingConvention.Cdecl)]
		static extern void SceneNodeUserData_CopyLayers(IntPtr self, IntPtr handle);

		[DllImport("nativeengine", EntryPoint="SceneNodeUserData_SetCullMode", CallingConvention = CallingConvention.Cdecl)]
		static extern void SceneNodeUserData_SetCullMode(IntPtr self, SceneNodeCullMode value);

		[DllImport("nativeengine", EntryPoint="SceneNodeUserData_GetCullMode", CallingConvention = CallingConvention.Cdecl)]
		static extern SceneNodeCullMode SceneNodeUserData_GetCullMode(IntPtr self);

		[DllImport("nativeengine", EntryPoint="SceneNodeUserData_SetUsageType", CallingConvention = CallingConvention.Cdecl)]
		static extern void SceneNodeUserData_SetUsageType(IntPtr self, SceneNodeUsageType value);

		[DllImport("nativeengine", EntryPoint="SceneNodeUserData_GetUsageType", CallingConvention = CallingConvention.Cdecl)]
		static extern SceneNodeUsageType SceneNodeUserData_GetUsageType(IntPtr self);

		[DllImport("nativeengine", EntryPoint="SceneNodeUserData_HasPvs", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool SceneNodeUserData_HasPvs(IntPtr self);

		[DllImport("nativeengine", EntryPoint="SceneNodeUserData_SetDeferred", CallingConvention = CallingConvention.Cdecl)]
		static extern void SceneNodeUserData_SetDeferred(IntPtr self, int part, [MarshalAs(UnmanagedType.U1)] bool value);

		[DllImport("nativeengine", EntryPoint="SceneNodeUserData_GetDeferred", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool SceneNodeUserData_GetDeferred(IntPtr self, int part);
		#endregion

		#region INativeReference
        [TemplateIgnore(true)]
        IntPtr INativeReference.Self {
			get {
				// A zero pointer means disposed or never initialised. Because every wrapper call
				// reads the pointer here, use after dispose throws ObjectDisposedException instead
				// of handing native code a null pointer.
				if (self == IntPtr.Zero) {
					throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
				}
				return self;
			}
		}
		#endregion

		#region IDisposable
		/// <summary>
		/// Raised only on the explicit Dispose path, before the native pointer is released.
		/// </summary>
		protected event Action Disposing;
		/// <summary>
		/// Passing autoDestroy false marks the pointer as borrowed. Finalization is then
		/// suppressed, so the not-disposed warning never prints for a wrapper that owns nothing.
		/// </summary>
		protected void InitSelf(IntPtr _self, bool autoDestroy = true) {
			self = _self;
			this.autoDestroy = autoDestroy;

			if (!autoDestroy) {
				GC.SuppressFinalize(this);
			}
		}

		private void CloseHandle() {
			// Only owned pointers are destroyed, and the pointer is zeroed afterwards so Self
			// throws from then on.
			if (self != IntPtr.Zero && autoDestroy) {
				SceneNodeUserData_Destruct(self);
				self = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Suppressing finalization after an explicit dispose keeps the finalizer warning from
		/// printing.
		/// </summary>
		void IDisposable.Dispose() {
			Dispose2(true);
			GC.SuppressFinalize(this);
		}

		public void Dispose() {
			((IDisposable)this).Dispose();
		}

		protected virtual void Dispose2(bool disposing) {
			// The disposed guard makes repeated calls harmless. CloseHandle runs whether disposing
			// is true or false.
			if(!disposed) {
				if(disposing) {
					if(Disposing != null) {
						Disposing();
					}
				}
				CloseHandle();
				disposed = true;
			}
		}

		/// <summary>
		/// Only writes a console warning. It does not call Dispose2, so the native object is
		/// released only through Dispose.
		/// </summary>
		~SceneNodeUserData() {
			Console.WriteLine("WARNING: Object of type " + "SceneNodeUserData" + " was not disposed");
		}
		#endregion

		#region Constructors & destructor
		private bool autoDestroy = true;

		/// <summary>
		/// Creates an owned native object for the given scene node. Subclasses can override this.
		/// </summary>
		protected virtual void ConstructNative(IntPtr sceneNode) {
			InitSelf(SceneNodeUserData_Construct(sceneNode));
		}

		private SceneNodeUserData(IntPtr self) {
			InitSelf(self, false);
		}
		
		/// <summary>
		/// Wraps an existing pointer without taking ownership, so disposing the result never
		/// destroys the native object.
		/// </summary>
		public static SceneNodeUserData FromHandle(IntPtr handle) {
			return new SceneNodeUserData(handle);
		}
		#endregion

		#region Methods

		public IntPtr Get() {
			return SceneNodeUserData_Get(((INativeReference)this).Self);
		}

		public int GetLayerCount() {
			return SceneNodeUserData_GetLayerCount(((INativeReference)this).Self);
		}

		public int GetLayer(int layerIndex) {
			return SceneNodeUserData_GetLayer(((INativeReference)this).Self, layerIndex);
		}

		public bool HasLayer(int layer) {
			return SceneNodeUserData_HasLayer(((INativeReference)this).Self, layer);
		}

		public bool AddLayer(int layer) {
			return SceneNodeUserData_AddLayer(((INativeReference)this).Self, layer);
		}

		public void RemoveLayer(int layer) {
			SceneNodeUserData_RemoveLayer(((INativeReference)this).Self, layer);
		}

		public bool SetLayer(int layerIndex, int layer) {
			return SceneNodeUserData_SetLayer(((INativeReference)this).Self, layerIndex, layer);
		}

		public void ClearLayers() {
			SceneNodeUserData_ClearLayers(((INativeReference)this).Self);
		}

		public void CopyLayers(IntPtr handle) {
			SceneNodeUserData_CopyLayers(((INativeReference)this).Self, handle);
		}

		public bool HasPvs() {
			return SceneNodeUserData_HasPvs(((INativeReference)this).Self);
		}

		public void SetDeferred(int part, [MarshalAs(UnmanagedType.U1)] bool value) {
			SceneNodeUserData_SetDeferred(((INativeReference)this).Self, part, value);
		}

		public bool GetDeferred(int part) {
			return SceneNodeUserData_GetDeferred(((INativeReference)this).Self, part);
		}
		#endregion

		#region Properties

		public SceneNodeCullMode CullMode {
			get { return SceneNodeUserData_GetCullMode(((INativeReference)this).Self); }
			set { SceneNodeUserData_SetCullMode(((INativeReference)this).Self, value); }
		}

		public SceneNodeUsageType UsageType {
			get { return SceneNodeUserData_GetUsageType(((INativeReference)this).Self); }
			set { SceneNodeUserData_SetUsageType(((INativeReference)this).Self, value); }
		}
		#endregion
	}}

namespace Ixtarex.Engine
{
	public partial class SceneNodeUserData
	{
		public void SetPrimaryRenderLayer(World.RenderLayer renderLayer)
		{
			SetPrimaryRenderLayer((int)renderLayer);
		}
		
		/// <summary>
		/// Index 0 is treated as the primary layer. With no layers there is no slot 0 to overwrite,
		/// so the value is appended instead; otherwise slot 0 is replaced and the other layers
		/// stay. The boolean results are ignored.
		/// </summary>
		public void SetPrimaryRenderLayer(int renderLayer)
		{
			if (GetLayerCount() == 0)
			{
				AddLayer(renderLayer);
				return;
			}
			SetLayer(0, renderLayer);
		}
		
		/// <summary>
		/// Resolves identifiers inside layer expressions. Names match case-insensitively, and
		/// Enum.TryParse also accepts numeric text. The result is the enum's integer value as a
		/// float, or 0 with false when nothing matches.
		/// </summary>
		public static bool GetRenderLayerValue(string alias, out float value)
		{
			World.RenderLayer layer;
			if (Enum.TryParse(alias, true, out layer))
			{
				value = (int)layer;
				return true;
			}
			value = 0;
			return false;
		}
		
		private static World.RenderLayer GetRenderLayerAlias(int renderLayer)
		{
			// Starts at PostProcessSetup and moves up to the largest enum value that is both at or
			// below renderLayer and above the current pick. A layer below PostProcessSetup
			// therefore keeps PostProcessSetup and gets a negative offset.
			World.RenderLayer alias = World.RenderLayer.PostProcessSetup;
			foreach (World.RenderLayer layer in Enum.GetValues(typeof(World.RenderLayer)))
			{
				if (renderLayer >= (int)layer && (int)alias < (int)layer)
				{
					alias = layer;
				}
			}
			return alias;
		}

		public string RenderLayers
		{
			get {
				string output = string.Empty;
				// The count is read once before the loop, and each index is then fetched
				// separately from native code.
				for(int i = 0, j = GetLayerCount(); i < j; ++ i)
				{
					int layer = GetLayer(i);
					World.RenderLayer alias = GetRenderLayerAlias(layer);
					int offset = layer - (int)alias;
					// A layer 3 above a named value N formats as "N + 3", 2 below as "N - 2", and
					// an exact match as "N". Each entry is followed by ", ".
					output += alias.ToString() + ((offset == 0) ? "" : (offset > 0) ? (" + " + string.Format("{0}", Math.Abs(offset))) : (" - " + string.Format("{0}", Math.Abs(offset)))) + ", ";
				}
				// Strips the trailing separator. With no layers the result is an empty string.
				return output.TrimEnd(new char[] { ',', ' ' });
			}
			set {
				// Clears first, so a null value leaves no layers and any part that fails to parse
				// is simply missing from the result.
				ClearLayers();
				string[] renderLayers = (value == null) ? null : value.Split(',');
				if (renderLayers != null)
				{
					foreach(string renderLayer in renderLayers)
					{
						float renderLayerValue;
						// Each comma-separated part is evaluated as an expression, with names
						// resolved through GetRenderLayerValue. Parts that fail are skipped
						// without error.
						if (MathExpression.ParseAndEvaluate(renderLayer, GetRenderLayerValue, out renderLayerValue))
						{
							// Rounds away from zero, so 2.5 becomes 3 and -2.5 becomes -3.
							AddLayer((int)Math.Round(renderLayerValue, 0, MidpointRounding.AwayFromZero));
						}
					}
				}
			}
		}
	}
}
