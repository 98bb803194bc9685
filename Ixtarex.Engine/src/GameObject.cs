using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Aspects;
using Ixtarex.Sequences;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    [Scriptable, FastAccess]
    public partial class GameObject : IDisposable, INativeReference, IGameNode, ITemplatable, IVolatileObject, IEngineFriendObject,
        IGameObjectCollectionObserver,
        IComponentCollectionObserver,
        ITraversable<GameObject>,
        ILockable,
        IRoutedEventNode
	{
		/// <summary>
		/// Handle to the native object. Zero means no native object is held: IsDisposed then
		/// reports true, and the INativeReference.Self getter throws ObjectDisposedException.
		/// </summary>
		[TemplateIgnore(true)]
		IntPtr self;
		/// <summary>
		/// Guards Dispose2 so the Disposing event and CloseHandle run at most once per instance.
		/// </summary>
		bool disposed;

		/// <summary>
		/// Progress fraction that Create reports once the template has been turned into an object
		/// and before the object is initialised.
		/// </summary>
		const float progressAfterTemplate = 0.7f;
		const float progressAfterCreate = 0.8f;
		const float progressAfterStart = 0.9f;

		private World world;
		/// <summary>
		/// Lifecycle and state bits, read through GetStatus and written through SetStatus, which
		/// raises OnStatusChanged on each real change. TemplateChanged saves this field and writes
		/// it back directly.
		/// </summary>
		private StatusFlags statusFlags;
		/// <summary>
		/// Persistent option bits such as CanSave, Pooled and Unordered. The constructor starts it
		/// at CanSave only.
		/// </summary>
		private FlagsType flags;
		/// <summary>
		/// Observed list: every add or removal calls back into the IComponentCollectionObserver
		/// members of this object.
		/// </summary>
		private ObservableComponentList components;
		/// <summary>
		/// Observed list: every add or removal calls back into the IGameObjectCollectionObserver
		/// members of this object, which keeps the children's cachedIndex in step.
		/// </summary>
		private ObservableGameObjectList children;
		private GameObject parent;
		/// <summary>
		/// Shared by every instance. It is filled from the first GameObject ever constructed and
		/// then exposed through DefaultTemplate.
		/// </summary>
		private static TObject defaultTemplate;
		private TObject template;
		private string templateLayer;
		/// <summary>
		/// Template property names marked as overridden. The set is created lazily and reset to
		/// null once it becomes empty, so null means there are no overrides.
		/// </summary>
		private HashSet<TName> overrides;

        /// <summary>
        /// When false, CloseHandle leaves the native object untouched and InitSelf suppresses
        /// finalization at once, because the handle is owned elsewhere.
        /// </summary>
        private bool autoDestroy = true;

        /// <summary>
        /// Raised from Dispose2 only on explicit disposal. The constructor hooks
        /// GameObject_Disposing to it, so the subtree is torn down before the native handle closes.
        /// </summary>
        protected event System.Action Disposing;

		#region Native
		/// <summary>
		/// Entry points of the native engine library. The wrappers below pass pointers to stack
		/// locals or pinned arrays, both for the inputs and for the ret outputs that native code
		/// fills.
		/// </summary>
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameObject_Destruct(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr GameObject_Construct();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameObject_BindToExistingSceneNode_private(IntPtr self, IntPtr sceneNode, [MarshalAs(UnmanagedType.U1)] bool keepChildren);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameObject_BindToNewSceneNode_private(IntPtr self, IntPtr world);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameObject_OnParentChanged_private(IntPtr self, IntPtr newParent);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameObject_OnNameChanged_private(IntPtr self, IntPtr name);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr GameObject_GetSceneNodeUserData_private(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameObject_SetSceneNodeUserData(IntPtr self, IntPtr userData);

		/// <summary>
		/// Batch call that takes a raw list of objects, a raw transform buffer and an element
		/// count. The public SetTransforms wrapper passes all three through unchanged.
		/// </summary>
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameObject_SetTransforms(IntPtr goList, IntPtr worldTransform, int count);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameObject_SetLocalPosition_private(IntPtr self, IntPtr value);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameObject_GetLocalPosition_private(IntPtr self, IntPtr ret);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameObject_SetLocalRotation_private(IntPtr self, IntPtr value);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameObject_GetLocalRotation_private(IntPtr self, IntPtr ret);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameObject_SetLocalScale_private(IntPtr self, IntPtr value);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameObject_GetLocalScale_private(IntPtr self, IntPtr ret);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameObject_SetEnabled_private(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool value);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool GameObject_IsEnabled_private(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameObject_SetWorldPosition_private(IntPtr self, IntPtr value);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameObject_GetWorldPosition_private(IntPtr self, IntPtr ret);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameObject_SetWorldScale_private(IntPtr self, IntPtr value);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameObject_GetWorldScale_private(IntPtr self, IntPtr ret);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameObject_SetWorldRotation_private(IntPtr self, IntPtr value);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameObject_GetWorldRotation_private(IntPtr self, IntPtr ret);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameObject_ObjectToWorld(IntPtr self, IntPtr vector3, IntPtr ret);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameObject_ObjectToWorld_private(IntPtr self, IntPtr vectors, int count);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameObject_RotateObjectToWorld_private(IntPtr self, IntPtr vectors, int count);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameObject_WorldToObject(IntPtr self, IntPtr vector3, IntPtr ret);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameObject_RotateObjectToWorld(IntPtr self, IntPtr vector3, IntPtr ret);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameObject_RotateWorldToObject(IntPtr self, IntPtr vector3, IntPtr ret);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameObject_WorldToObject_private(IntPtr self, IntPtr vectors, int count);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr GameObject_GetColladaMaterial_private(IntPtr self, IntPtr name);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool GameObject_SetColladaMaterial_private(IntPtr self, IntPtr name, IntPtr material);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr GameObject_GetNodeNameId(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr GameObject_GetNodeId_private(IntPtr self);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameObject_SetNodeId_private(IntPtr self, IntPtr uid);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void GameObject_GetRelativeTransformation_private(IntPtr self, IntPtr outMatrix4, IntPtr rootObject);
		#endregion

		/// <summary>
		/// Every native wrapper reads the handle through this getter, so a call made after
		/// CloseHandle throws instead of sending a zero pointer to native code.
		/// </summary>
		[TemplateIgnore(true)]
		IntPtr INativeReference.Self
		{
			get
			{
				if (self == IntPtr.Zero)
					throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
				return self;
			}
		}

        /// <summary>
        /// Installs the native handle. With autoDestroy false, this instance is not the owner:
        /// CloseHandle will skip destruction and the finalizer is suppressed right away.
        /// </summary>
        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
                GC.SuppressFinalize(this);
        }

		/// <summary>
		/// Destroys the native object only when this instance owns it, then zeroes the handle.
		/// After that IsDisposed is true and later native calls throw ObjectDisposedException. A
		/// handle this instance does not own is kept as it is.
		/// </summary>
		void CloseHandle()
		{
			if (self != IntPtr.Zero && autoDestroy)
			{
				GameObject_Destruct(self);
				self = IntPtr.Zero;
			}
		}

        /// <summary>
        /// Explicit disposal path, reached from Destroy for objects that are not pooled. It runs
        /// the full tear-down and then suppresses the finalizer.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose2(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The Disposing event, and with it the recursive tear-down in GameObject_Disposing, fires
        /// only when disposing is true, while the handle is closed in both cases. The disposed flag
        /// turns repeat calls into no-ops.
        /// </summary>
        protected virtual void Dispose2(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    Disposing?.Invoke();
                }
                CloseHandle();
                disposed = true;
            }
        }

        /// <summary>
        /// Runs only when neither Dispose nor InitSelf with autoDestroy false suppressed
        /// finalization, and all it does is print a warning.
        /// </summary>
        ~GameObject()
        {
            Console.WriteLine("WARNING: Object of type GameObject was not disposed");
        }

        /// <summary>
        /// Managed view of the native scene node's user data. BindToSceneNode and
        /// BindToExistingSceneNode refresh it from the node they bind.
        /// </summary>
        SceneNodeUserData sceneNodeUserData = null;
        /// <summary>
        /// Render layers set explicitly through RenderLayers. Null means none were set, in which
        /// case an EditorOnly object gets the EditorOnly layer.
        /// </summary>
        string renderLayers = null;
        /// <summary>
        /// Backing delegate for IVolatileObject.ReferenceChanged, invoked from
        /// IVolatileObject.OnReferenceChanged.
        /// </summary>
        ValueChangedEventHandler<object> referenceChanged = null;

        // Child and component indexes cached for faster scene ordering comparisons
        int childIndex = -1;
        /// <summary>
        /// Position among the parent's children, written by the parent's collection observer after
        /// each insert or removal. GetNext, GetPrevious and the scene-order comparer all depend on
        /// it being current.
        /// </summary>
        int cachedIndex = -1;

		/// <summary>
		/// Virtual, so a subclass can construct a different native object. The base version creates
		/// a plain native game object that this instance owns.
		/// </summary>
		protected virtual void ConstructNative()
		{
		    InitSelf(GameObject_Construct(), true);
		}

        protected void BindToExistingSceneNode_private(IntPtr sceneNode, bool keepChildren)
        {
            GameObject_BindToExistingSceneNode_private(((INativeReference)this).Self, sceneNode, keepChildren);
        }

        protected void BindToNewSceneNode_private(IntPtr world)
        {
            GameObject_BindToNewSceneNode_private(((INativeReference)this).Self, world);
        }

        protected void OnParentChanged_private(IntPtr newParent)
        {
            GameObject_OnParentChanged_private(((INativeReference)this).Self, newParent);
        }

		/// <summary>
		/// The name is copied into a native UTF-8 buffer that is freed as soon as the call returns,
		/// so the pointer is valid only during the call.
		/// </summary>
		protected void OnNameChanged_private(string name)
		{
		    IntPtr nameMarshaler = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
		    GameObject_OnNameChanged_private(((INativeReference)this).Self, nameMarshaler);
		    UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nameMarshaler);
		}

        public void SetSceneNodeUserData(IntPtr userData)
        {
            GameObject_SetSceneNodeUserData(((INativeReference)this).Self, userData);
        }

        public static void SetTransforms(IntPtr goList, IntPtr worldTransform, Int32 count)
        {
            GameObject_SetTransforms(goList, worldTransform, count);
        }

        protected void SetEnabled_private(bool value)
        {
            GameObject_SetEnabled_private(((INativeReference)this).Self, value);
        }

        protected bool IsEnabled_private()
        {
            return GameObject_IsEnabled_private(((INativeReference)this).Self);
        }

        /// <summary>
        /// Argument and result are stack values, so their addresses need no pinning. Native code
        /// reads the point and writes the converted point into ret.
        /// </summary>
        public unsafe Vector3 ObjectToWorld(Vector3 vector3)
        {
            Vector3 ret = new Vector3();

            GameObject_ObjectToWorld(((INativeReference)this).Self, new IntPtr(&vector3), new IntPtr(&ret));
            return ret;
        }

        protected void ObjectToWorld_private(System.IntPtr vectors, int count)
        {
            GameObject_ObjectToWorld_private(((INativeReference)this).Self, vectors, count);
        }

        protected void RotateObjectToWorld_private(System.IntPtr vectors, int count)
        {
            GameObject_RotateObjectToWorld_private(((INativeReference)this).Self, vectors, count);
        }

        public unsafe Vector3 WorldToObject(Vector3 vector3)
        {
            Vector3 ret = new Vector3();

            GameObject_WorldToObject(((INativeReference)this).Self, new IntPtr(&vector3), new IntPtr(&ret));
            return ret;
        }

        public unsafe Vector3 RotateObjectToWorld(Vector3 vector3)
        {
            Vector3 ret = new Vector3();

            GameObject_RotateObjectToWorld(((INativeReference)this).Self, new IntPtr(&vector3), new IntPtr(&ret));
            return ret;
        }

        public unsafe Vector3 RotateWorldToObject(Vector3 vector3)
        {
            Vector3 ret = new Vector3();

            GameObject_RotateWorldToObject(((INativeReference)this).Self, new IntPtr(&vector3), new IntPtr(&ret));
            return ret;
        }

        protected void WorldToObject_private(System.IntPtr vectors, int count)
        {
            GameObject_WorldToObject_private(((INativeReference)this).Self, vectors, count);
        }

        /// <summary>
        /// Returns the raw native material handle. GetColladaMaterial maps a zero handle to null.
        /// </summary>
        protected IntPtr GetColladaMaterial_private(string name)
        {
            IntPtr selfPtr = ((INativeReference)this).Self;
            // The name buffer is released right after the native lookup, before the handle is
            // returned.
            IntPtr nameMarshaler = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
            IntPtr ret = GameObject_GetColladaMaterial_private(selfPtr, nameMarshaler);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nameMarshaler);
            return ret;
        }

        protected bool SetColladaMaterial_private(string name, System.IntPtr material)
        {
            IntPtr selfPtr = ((INativeReference)this).Self;
            IntPtr nameMarshaler = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
            bool ret = GameObject_SetColladaMaterial_private(selfPtr, nameMarshaler, material);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nameMarshaler);
            return ret;
        }

        protected void GetRelativeTransformation_private(System.IntPtr outMatrix4, System.IntPtr rootObject)
        {
            GameObject_GetRelativeTransformation_private(((INativeReference)this).Self, outMatrix4, rootObject);
        }

        protected IntPtr SceneNodeUserData_private
        {
            get
            {
                return GameObject_GetSceneNodeUserData_private(((INativeReference)this).Self);
            }
        }

		/// <summary>
		/// Each transform accessor copies through a stack local: the getter lets native code fill
		/// ret, and the setter passes the address of the value parameter.
		/// </summary>
		protected unsafe Vector3 LocalPosition_private
		{
			get
            {
				IntPtr selfPtr = ((INativeReference)this).Self;
				Vector3 ret = new Vector3();
				GameObject_GetLocalPosition_private(selfPtr, new IntPtr(&ret));
				return ret;
			}
			set
            {
				GameObject_SetLocalPosition_private(((INativeReference)this).Self, new IntPtr(&value));
			}
		}

		protected unsafe Quaternion LocalRotation_private
		{
			get
            {
				IntPtr selfPtr = ((INativeReference)this).Self;
				Quaternion ret = new Quaternion();
				GameObject_GetLocalRotation_private(selfPtr, new IntPtr(&ret));
				return ret;
			}
			set
            {
				GameObject_SetLocalRotation_private(((INativeReference)this).Self, new IntPtr(&value));
			}
		}

		protected unsafe Vector3 LocalScale_private
		{
			get
            {
				IntPtr selfPtr = ((INativeReference)this).Self;
				Vector3 ret = new Vector3();
				GameObject_GetLocalScale_private(selfPtr, new IntPtr(&ret));
				return ret;
			}
			set
            {
				GameObject_SetLocalScale_private(((INativeReference)this).Self, new IntPtr(&value));
			}
		}

		protected unsafe Vector3 WorldPosition_private
		{
			get
            {
				IntPtr selfPtr = ((INativeReference)this).Self;
				Vector3 ret = new Vector3();
				GameObject_GetWorldPosition_private(selfPtr, new IntPtr(&ret));
				return ret;
			}
			set
            {
				GameObject_SetWorldPosition_private(((INativeReference)this).Self, new IntPtr(&value));
			}
		}

		protected unsafe Vector3 WorldScale_private
		{
			get
            {
				IntPtr selfPtr = ((INativeReference)this).Self;
				Vector3 ret = new Vector3();
				GameObject_GetWorldScale_private(selfPtr, new IntPtr(&ret));
				return ret;
			}
			set
            {
				GameObject_SetWorldScale_private(((INativeReference)this).Self, new IntPtr(&value));
			}
		}

		protected unsafe Quaternion WorldRotation_private
		{
			get
            {
				IntPtr selfPtr = ((INativeReference)this).Self;
				Quaternion ret = new Quaternion();
				GameObject_GetWorldRotation_private(selfPtr, new IntPtr(&ret));
				return ret;
			}
			set
            {
				GameObject_SetWorldRotation_private(((INativeReference)this).Self, new IntPtr(&value));
			}
		}

		/// <summary>
		/// Read-only from managed code. The result is converted from the native UTF-8 string that
		/// the engine returns.
		/// </summary>
		public string NodeNameId
		{
			get
            {
				IntPtr selfPtr = ((INativeReference)this).Self;
				string ret = null;
				IntPtr nullstr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(ret);
				ret = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(GameObject_GetNodeNameId(selfPtr));
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nullstr);
				return ret;
			}
		}

		protected string NodeId_private
        {
			get
            {
				IntPtr selfPtr = ((INativeReference)this).Self;
				string ret = null;
				IntPtr nullstr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(ret);
				ret = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(GameObject_GetNodeId_private(selfPtr));
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nullstr);
				return ret;
			}
			// The new id is copied into a temporary UTF-8 buffer, which is released right after
			// the native call.
			set
            {
				IntPtr selfPtr = ((INativeReference)this).Self;
				IntPtr uidMarshaler = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(value);
				GameObject_SetNodeId_private(selfPtr, uidMarshaler);
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(uidMarshaler);
			}
		}
        #region Static methods
        /// <summary>
        /// Synchronous creation entry point. Without a template, it builds a bare object bound to
        /// sceneNode (or to a new node when sceneNode is zero) and, unless SuspendCreate is set,
        /// creates and starts it at once. With a template it tries a pool first, then falls back to
        /// instantiating the template.
        /// </summary>
        internal static GameObject Create(World world, TObject template = null, IntPtr sceneNode = new IntPtr(), GameObject parent = null,
            string name = null, Vector3? position = null, Quaternion? rotation = null, CreateOptions options = CreateOptions.None,
            IProgress<float> progress = null)
        {
            if (world == null)
                throw new ArgumentNullException("world");

            GameObject gameObject = null;
            // The object is headless if either the world or the options ask for it. A headless
            // request in a world that is not headless makes isHeadless differ from world.Headless,
            // and that later rules out pooling.
            bool isHeadless = world.Headless || options.HasFlag(CreateOptions.Headless);
            bool forcePool = options.HasFlag(CreateOptions.ForcePooled);
            bool forceCreate = options.HasFlag(CreateOptions.ForceUnpooled);
            bool suspendCreate = options.HasFlag(CreateOptions.SuspendCreate);
            bool supportExternalReference = options.HasFlag(CreateOptions.SupportExternalReference);
            if (template == null)
            {
                gameObject = new GameObject(world, sceneNode);
                InitGameObject(gameObject, parent, name, position, rotation, options, false);
                if (!suspendCreate)
                {
                    gameObject.OnCreate();
                    gameObject.OnStart();
                    gameObject.OnPostStart();
                }
                return gameObject;
            }
            // Only the explicit Headless option conflicts with ForcePooled. Next, ForceUnpooled
            // combined with ForcePooled is rejected.
            if (options.HasFlag(CreateOptions.Headless) & forcePool)
                throw new InvalidOperationException("Can't force pooling on a headless object.");
            if (forceCreate & forcePool)
                throw new InvalidOperationException("ForcePool and ForceCreate options are mutually exclusive.");
            // A pool is tried only when the requested headless mode matches the world's and
            // unpooled creation was not forced. Example: a world that is not headless with the
            // Headless option gives isHeadless true against world.Headless false, so the pool is
            // skipped.
            if (isHeadless == world.Headless && !forceCreate)
            {
                // Try to use pool
                var pool = world.TryGetGameObjectPool(template);
                // An existing pool is used only if it is Mandatory or pooling is forced. With
                // ForcePooled and no pool yet, the world supplies one.
                if (pool == null && forcePool)
                    pool = world.GetGameObjectPool(template);
                if (pool != null && (pool.Mandatory || forcePool))
                {
                    var spawnOptions = new GameObjectPool.PoolInstancingOptions() { SuspendCreate = (options & CreateOptions.SuspendCreate) != 0 };
                    // A missing position spawns at the zero vector. The name falls back to the
                    // spawned object's current name, and enable=true makes InitGameObject reset
                    // state that a reused instance may still carry.
                    gameObject = pool.Spawn(position ?? new Vector3(), rotation, spawnOptions);
                    InitGameObject(gameObject, parent, name ?? gameObject.Name, position, rotation, options, true);
                    if (!suspendCreate)
                    {
                        gameObject.OnCreate();
                        gameObject.OnStart();
                        gameObject.OnPostStart();
                    }
                }
            }
            // Use pool failed, create the object from scratch
            if (gameObject == null)
            {
                // The context carries the options with SuspendCreate added, so nothing built from
                // the template starts its lifecycle during instantiation. With
                // SupportExternalReference, references can also resolve against the world root.
                var templateContext = world.CreateTemplateContext();
                templateContext["CreateOptions"] = options | CreateOptions.SuspendCreate;
                if (supportExternalReference)
                    templateContext.ExternalReferenceRoot = world.Root;
                gameObject = template.ToObject<GameObject>(templateContext);
                // If the template yields no GameObject, an empty object is made in the world
                // instead, so this path never returns null.
                if (gameObject == null)
                    gameObject = new GameObject(world);
                progress?.Report (progressAfterTemplate);
                // Force suspend create to be able to report progress when appropriate
				InitGameObject(gameObject, parent, name, position, rotation, options | CreateOptions.SuspendCreate, false);
				// FinishCreate clears SuspendCreate and runs create, start and post-start. When
				// the caller asked to suspend, the object waits in that state until FinishCreate
				// is called.
				if (!suspendCreate)
	                gameObject.FinishCreate();
            }
            return gameObject;
        }

        /// <summary>
        /// Runs the async creation inside a scope of the world's context and hands the task to the
        /// world to track. The caller gets back whatever RegisterObjectCreationTask returns.
        /// </summary>
        internal static Task<GameObject> CreateAsync(World world, TObject template = null, IntPtr sceneNode = new IntPtr(), GameObject parent = null,
            string name = null, Vector3? position = null, Quaternion? rotation = null, CreateOptions options = CreateOptions.None, IProgress<float> progress = null,
            CancellationToken cancellationToken = new CancellationToken())
        {
            using (var scope = world.Context.Scope())
            {
                var task = _CreateAsync(world, template, sceneNode, parent, name, position, rotation, options, progress, cancellationToken);
                return world.RegisterObjectCreationTask(task);
            }
        }

        /// <summary>
        /// The object is built through world.RunTask with SuspendCreate forced and without parent,
        /// position or rotation. Those are applied afterwards, and then the lifecycle is finished
        /// unless the caller asked to suspend.
        /// </summary>
        private static async Task<GameObject> _CreateAsync(World world, TObject template = null, IntPtr sceneNode = default(IntPtr), GameObject parent = null,
            string name = null, Vector3? position = null, Quaternion? rotation = null, CreateOptions options = CreateOptions.None, IProgress<float> progress = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // The linked source is cancelled when either the caller's token or the world's level
            // token is cancelled, and it is disposed when the method exits.
            using (var token =
                CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, world.LevelCancellationToken))
            {
                var gameObject = await world.RunTask(() => Create(world, template, name: name, options: options | CreateOptions.SuspendCreate));

                // If cancellation arrived, or the parent was destroyed while the object was being
                // built, the new object is destroyed. ThrowIfCancellationRequested covers
                // cancellation, and the explicit throw covers a destroyed parent when nothing was
                // cancelled.
                if (token.IsCancellationRequested || (parent?.Destroyed ?? false))
                {
                    gameObject.Destroy();
                    token.Token.ThrowIfCancellationRequested();
                    throw new OperationCanceledException("Parent has been destroyed");
                }

                InitGameObject(gameObject, parent, name, position, rotation, options | CreateOptions.SuspendCreate, false);
                if (!options.HasFlag(CreateOptions.SuspendCreate))
                    gameObject.FinishCreate();

                return gameObject;
            }
        }

        /// <summary>
        /// Applies the caller's requested state to a freshly built or pooled object. enable is true
        /// only for pooled instances: for those, Enabled, EditorOnly, position and rotation are
        /// reset to defaults when the caller gave none, because a reused object may still hold old
        /// values.
        /// </summary>
        private static void InitGameObject(GameObject gameObject, GameObject parent, string name, Vector3? position, Quaternion? rotation,
            CreateOptions options, bool enable)
        {
            bool autoRename = (options & CreateOptions.RenameDuplicate) != 0;
            // Without an explicit name, the template supplies one: its source file name without
            // the extension, or else its own name unless that is the default. Example: source
            // Crate.Preset.entity gives Crate.Preset and then Crate. A name taken from the
            // template is always made unique among siblings.
            if (name == null && gameObject.Template != null)
            {
                if (!string.IsNullOrEmpty(gameObject.Template.SourceName))
                {
                    name = System.IO.Path.GetFileNameWithoutExtension(gameObject.Template.SourceName);
                    // Cope with template which has been authored and named <ProperName>.Preset.entity
                    if (name.EndsWith(".Preset"))
                        name = System.IO.Path.GetFileNameWithoutExtension(name);
                }
                else if (gameObject.Template.Name != (TName)"$default")
                    name = gameObject.Template.Name.Name;
                autoRename = true;
            }
            // Fallback when neither the caller nor the template gives a name. It is also made
            // unique, so a second unnamed child under the same parent becomes Object#2.
            if (name == null)
            {
                name = "Object";
                autoRename = true;
            }
            // Set unique name only if rename flag was used, and the desired name wasn't provided
            if (autoRename && parent != null)
                name = parent.GetUniqueName(name);
            gameObject.Name = name;

            // Override the status and enabled flag if needed
            bool suspendCreate = options.HasFlag(CreateOptions.SuspendCreate);
            // SuspendCreate is set or cleared from the options on every call, and OnCreate does
            // nothing until FinishCreate clears it.
            gameObject.SetStatus(StatusFlags.SuspendCreate, suspendCreate);
            if (options.HasFlag(CreateOptions.Disabled))
                gameObject.Enabled = false;
            else if (enable)
                gameObject.Enabled = true;

            // Set the flag bits
            if (options.HasFlag(CreateOptions.EditorOnly))
                gameObject.EditorOnly = true;
            else if (enable)
                gameObject.EditorOnly = false;
            // Unordered comes from the option or is inherited from the parent. This method only
            // ever sets the flag and never clears it.
            if (options.HasFlag(CreateOptions.Unordered) || parent?.GetFlag(FlagsType.Unordered) == true)
                gameObject.SetFlag(FlagsType.Unordered, true);

            // Position and rotation arrive in world space and are converted into the parent's
            // local space. Example: a parent at world (10,0,0) with no rotation or scale and a
            // requested (12,0,0) gives local (2,0,0). Rotation becomes inverse(parent world
            // rotation) * requested.
            if (position != null)
                gameObject.LocalPosition = parent != null ? parent.WorldToObject(position.Value) : position.Value;
            else if (enable)
                gameObject.LocalPosition = Vector3.Zero;
            if (rotation != null)
                gameObject.LocalRotation = parent != null
                    ? parent.WorldRotation.Inverse() * rotation.Value
                    : rotation.Value;
            else if (enable)
                gameObject.LocalRotation = Quaternion.Identity;

            // The parent is assigned last, after naming and transform, so the Parent setter can
            // bring activation and start state in line with the new parent.
            if (parent != null)
                gameObject.Parent = parent;
        }

        /// <summary>
        /// Creates a GameObject in the given world from a file with the given properties.
        /// </summary>
        /// <param name="world"></param>
        /// <param name="path">Path to the file.</param>
        /// <param name="parent"></param>
        /// <param name="name"></param>
        /// <param name="position"></param>
        /// <param name="rotation"></param>
        /// <returns></returns>
        public static async Task<GameObject> CreateFromFileAsync(World world, string path, GameObject parent = null, string name = null, Vector3? position = null,
            Quaternion? rotation = null, CreateOptions options = CreateOptions.None, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The loading source depends on world settings: the package database when
            // LoadFromPackageDatabase is set, otherwise a file parse that is given the
            // LoadFromFile and GeneratedFilesPath settings. The casts expect those settings to
            // hold bool and string values.
            TObject templateObject = null;

            ParseOptions parseOptions = new ParseOptions()
            {
                SupportsCApi = (bool) world.GetValue("World", "UseCapi"),
                UsesCamelCase = false,
            };

            bool loadFromFile = (bool) world.GetValue("World", "LoadFromFile");
            string generatedFilesPath = (string) world.GetValue("World", "GeneratedFilesPath");
            bool usePackageSystem = (bool) world.GetValue("World", "LoadFromPackageDatabase");
            if (usePackageSystem)
                templateObject = await EntityLoader.GetEntityAsync(path);
            else
                templateObject = await FileHelper.RetrieveEntity2FromFileAsync(path, loadFromFile, generatedFilesPath, parseOptions, cancellationToken);

            // A null template, from a badly formatted file or a missing one, becomes
            // InvalidDataException before any object is created.
            if (templateObject == null)
                throw new InvalidDataException($@"Error Loaded object, file ""{path}"" bad format or file doesn't exist.");

            // No progress reporter is passed on. Creation goes through CreateAsync, so the world
            // tracks the task.
            return await CreateAsync(world, templateObject, default(IntPtr), parent, name, position, rotation, options, null, cancellationToken);
        }

		/// <summary>
		/// Creates a GameObject from a xml or json stream.
		/// The data will be parsed depending on the file/streamed data extension
		/// </summary>
		/// <param name="world"></param>
		/// <param name="stream"> The steam representing a TObject in json or xml</param>
		/// <param name="sourceName"> The file used to parse the xml/json, only the extension is important here</param>
		/// <param name="parent"></param>
		/// <param name="name"></param>
		/// <param name="position"></param>
		/// <param name="rotation"></param>
		/// <returns></returns>
		public static async Task<GameObject> CreateFromStreamAsync(World world, Stream stream, string sourceName, GameObject parent = null, string name = null, Vector3? position = null,
			Quaternion? rotation = null, CreateOptions options = CreateOptions.None, CancellationToken cancellationToken = default(CancellationToken))
		{
			TObject templateObject = null;

			// TemplateExtensionOverride carries sourceName, so the parser chooses json or xml from
			// its extension rather than from the stream content.
			ParseOptions parseOptions = new ParseOptions()
			{
				SupportsCApi = (bool)world.GetValue("World", "UseCapi"),
				UsesCamelCase = false,
				TemplateExtensionOverride = sourceName
			};

			// The whole stream is read as text before parsing begins.
			StreamReader streamReader = new StreamReader(stream);

			string data = streamReader.ReadToEnd();

			templateObject = await FileHelper.RetrieveEntity2FromTextAsync(data, parseOptions, cancellationToken);

			if (templateObject == null)
				throw new InvalidDataException($@"Error Loading object");

			return await CreateAsync(world, templateObject, default(IntPtr), parent, name, position, rotation, options, null, cancellationToken);
		}

        /// <summary>
        /// Adds a GameObject (given a template) to this GameObject.
        /// </summary>
        /// <param name="template"></param>
        /// <param name="name"></param>
        /// <param name="position"></param>
        /// <param name="rotation"></param>
        /// <returns></returns>
        public async Task<GameObject> AddGameObjectAsync(TObject template = null, string name = null, Vector3? position = null, Quaternion? rotation = null, CreateOptions options = CreateOptions.None,
            IProgress<float> progress = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The new object is created as a child of this one through CreateAsync, so the world
            // tracks it like any other async creation.
            return await CreateAsync(World, template, parent: this, name: name, position: position, rotation: rotation, options: options, progress: progress);
        }

        /// <summary>
        /// Adds a GameObject (given a file) to this GameObject.
        /// </summary>
        /// <param name="path">Path to the *.entity2 file.</param>
        /// <param name="name"></param>
        /// <param name="position"></param>
        /// <param name="rotation"></param>
        /// <returns></returns>
        [Scriptable]
        public GameObject AddGameObjectFromFile(string path, string name = null, Vector3? position = null, Quaternion? rotation = null, CreateOptions options = CreateOptions.None)
        {
            return GameObject.CreateFromFile(World, path, this, name, position, rotation, options);
        }

        public async Task<GameObject> AddGameObjectFromFileAsync(string path, string name = null, Vector3? position = null, Quaternion? rotation = null, CreateOptions options = CreateOptions.None,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            return await GameObject.CreateFromFileAsync(World, path, this, name, position, rotation, options, cancellationToken);
        }

        public GameObject AddGameObjectFromStream(Stream stream, string sourceName, string name = null, Vector3? position = null, Quaternion? rotation = null, CreateOptions options = CreateOptions.None)
        {
            return GameObject.CreateFromStream(World, stream, sourceName, this, name, position, rotation, options);
        }

        public async Task<GameObject> AddGameObjectFromStreamAsync(Stream stream, string sourceName, string name = null, Vector3? position = null, Quaternion? rotation = null, CreateOptions options = CreateOptions.None,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            return await GameObject.CreateFromStreamAsync(World, stream, sourceName, this, name, position, rotation, options, cancellationToken);
        }

		internal GameObject AddGameObjectFromSceneNode(IntPtr sceneNode, string name = null, CreateOptions options = CreateOptions.None)
        {
            // Builds an object without a template, bound to the given native scene node, and makes
            // it a child of this object.
            return GameObject.Create(World, null, sceneNode, this, name, options: options);
        }
        #endregion

        /// <summary>
        /// Calling Destroy twice is harmless, because a zero handle returns at once. Pooled objects
        /// go back to their pool instead of being disposed, so their native node survives.
        /// </summary>
        public void Destroy()
		{
			if (IsDisposed())
				return;

			if (GetFlag(FlagsType.Pooled))
			{
				GameObjectPool.Unspawn(this);
				return;
			}
			((IDisposable)this).Dispose();
		}

		/// <summary>
		/// Tear-down that runs through the Disposing event before the native handle closes.
		/// Detaching from the parent first keeps the parent's list and events consistent, and
		/// OnDestroy stops and marks the subtree destroyed before children and components are
		/// released.
		/// </summary>
		void GameObject_Disposing()
		{
			Parent = null;
			Enabled = false;
			OnDestroy();

			// Make sure every children and components is disposed
			children.Reverse().ToArray().ForEach(x => x.Destroy());
			// Both lists are copied and walked last to first, because Destroy and RemoveComponent
			// remove entries from the live lists while the loops run.
			foreach (var component in components.Reverse().ToArray())
				RemoveComponent(component);

			((ITemplatable)this).Template = null;
		}

		/// <summary>
		/// Based on the handle rather than the disposed flag, so an object whose handle it does not
		/// own still reports false after Dispose.
		/// </summary>
		public bool IsDisposed()
		{
			return (self == IntPtr.Zero);
		}

		private GameObject(World world)
			: this(world, IntPtr.Zero)
		{
		}

		/// <summary>
		/// The order matters: the lists exist before the native node is bound, and InitTemplate
		/// runs last so the first instance, captured as DefaultTemplate, is already fully set up.
		/// New objects start Enabled with only CanSave set.
		/// </summary>
		private GameObject(World world, IntPtr sceneNode)
		{
			if (world == null)
				throw new ArgumentNullException("world");
			this.world = world;
			SetStatus(StatusFlags.Enabled, true);
			flags = FlagsType.CanSave;
			children = new ObservableGameObjectList(this);
			components = new ObservableComponentList(this);
			InitNative(sceneNode);
			InitTemplate();
		}

		/// <summary>
		/// Creates the native object and binds it to an existing scene node or a new one. Only
		/// after that is the managed tear-down subscribed to Disposing.
		/// </summary>
		private void InitNative(IntPtr sceneNode)
		{
		    ConstructNative();
		    BindToSceneNode(sceneNode);
			Disposing += GameObject_Disposing;
		}

		/// <summary>
		/// Gets the absolute path of this GameObject, starting with the object's name.
		/// </summary>
		public string Path
		{
			// Built recursively from the parents. Example: a scene root gives "", its child A
			// gives "/A", A's child B gives "/A/B". An object with no parent that is not a scene
			// root gives "unrooted:/Name".
			get
            {
				if (parent != null)
					return parent.Path + "/" + Name;
				return IsSceneRoot ? "" : ("unrooted:/" + Name);
			}
		}

		public override string ToString()
		{
			return Path;
		}

		/// <summary>
		/// Find a game object in the descendants of this GameObject.
		/// </summary>
		/// <returns>The game object found, or null if this game object was not found.</returns>
		public GameObject FindObject(string path)
		{
			// Returns the first match of FindObjects, in the order the query yields matches.
			if (path == null)
				return null;
			return FindObjects(path).FirstOrDefault();
		}

		/// <summary>
		/// Finds a set of game objects that match the given path string. The path can contain '*' characters which match any string
		/// of characters. Looking up parents is not yet supported.
		/// </summary>
		/// <param name="path">The path to look for.</param>
		/// <returns>IEnumerable of GameObject containing the set of matching objects.</returns>
		public IEnumerable<GameObject> FindObjects(string path)
		{
			if (path == null)
				return Enumerable.Empty<GameObject>();
			// A query that does not describe an object-to-object lookup gives an empty result
			// rather than an exception.
			var query = new PathQuery(path);
			if (!query.IsSupported(PathObjectType.Object, PathObjectType.Object))
				return Enumerable.Empty<GameObject>();
			return query.FindObjects(this);
		}

		/// <summary>
		/// Find a component in the descendants of this GameObject.
		/// </summary>
		/// <typeparam name="T">The type of the component.</typeparam>
		/// <param name="path">The path is composed of a relative gameobject path followed by the component name.</param>
		/// <returns>The game object found, or null if this game object was not found.</returns>
		/// <example>FirstPersonController/Display/AnimatorComponent</example>
		public T FindComponent<T>(string path) where T : Component
		{
			// Type filtering happens after the path match, so the result is the first component of
			// type T among all matches.
			if (string.IsNullOrEmpty(path))
				return null;
			return FindComponents(path).OfType<T>().FirstOrDefault();
		}

		/// <summary>
		/// Find a component in the descendants of this GameObject.
		/// </summary>
		/// <param name="path">The path is composed of a relative gameobject path followed by the component name.</param>
		/// <returns>The game object found, or null if this game object was not found.</returns>
		/// <example>FirstPersonController/Display/AnimatorComponent</example>
		public Component FindComponent(string path)
		{
			if (string.IsNullOrEmpty(path))
				return null;
			return FindComponents(path).FirstOrDefault();
		}

		/// <summary>
		/// Finds a set of components that match the given path string. The path can contain '*' characters which match any string
		/// of characters. Looking up parents is not yet supported.
		/// </summary>
		/// <param name="path">The path to look for.</param>
		/// <example>FirstPersonController/Display/*</example>
		/// <returns>IEnumerable of components containing the set of matching objects.</returns>
		public IEnumerable<T> FindComponents<T>(string path) where T : Component
		{
			if (string.IsNullOrEmpty(path))
				return Enumerable.Empty<T>();
			var query = new PathQuery(path);
			if (!query.IsSupported(PathObjectType.Object, PathObjectType.Component))
				return Enumerable.Empty<T>();
			return query.FindComponents(this).OfType<T>();
		}

		/// <summary>
		/// Finds a set of components that match the given path string. The path can contain '*' characters which match any string
		/// of characters. Looking up parents is not yet supported.
		/// </summary>
		/// <param name="path">The path to look for.</param>
		/// <returns>IEnumerable of components containing the set of matching objects.</returns>
		public IEnumerable<Component> FindComponents(string path)
		{
			if (string.IsNullOrEmpty(path))
				return Enumerable.Empty<Component>();
			var query = new PathQuery(path);
			if (!query.IsSupported(PathObjectType.Object, PathObjectType.Component))
				return Enumerable.Empty<Component>();
			return query.FindComponents(this);
		}

		// The type names are just crazy with '+' in the name, so I'm using the "full name" instead.
		public Component FindComponentByType(GameObject gameObject, string type)
		{
			// Checks each component's type and all of its base types, so a base-class full name
			// also matches derived components. Returns the first match in component order, or
			// null.
			return gameObject.Components.FirstOrDefault(c =>
			{
				for (var t = c.GetType(); t != null; t = t.BaseType)
					if (t.FullName == type)
						return true;
				return false;
			});
		}

		#region Components
		/// <summary>
		/// Gets a ReadOnlyCollection containing all components directly attached to this GameObject.
		/// </summary>
		[Browsable(false)]
		public IEnumerable<Component> Components { get { return components; } }

		/// <summary>
		/// Gets the number of direct child components of this GameObject.
		/// </summary>
		[Browsable(false)]
		public int ComponentsCount { get { return components.Count; } }

		/// <summary>
		/// Returns null when the type name cannot be resolved, rather than throwing.
		/// </summary>
		public Component AddComponent(string typeName, params object[] args)
		{
			var type = TypeUtil.GetType(typeName);
			if (type != null)
				return AddComponent(type, args);
			return null;
		}

		/// <summary>
		/// Creates a component from the list of registered assemblies in the engine, assigns it to this GameObject and returns it.
		/// </summary>
		/// <param name="type">The type to add.</param>
		/// <param name="args">Any number of parameters to help constructing the component.</param>
		public Component AddComponent(Type type, params object[] args)
		{
			// Headless when the world is headless or the running application was started headless.
			var headless = (World != null && World.Headless) || GameApplication.Instance?.Args?.Headless == true;
			return AddComponent(type, headless, args);
		}

		/// <summary>
		/// The new component is attached, enabled and then brought up to this object's stage in
		/// order: created, then started, then post-started. If any step throws, the finally block
		/// removes it again so no half-initialised component stays attached, and the exception
		/// still propagates.
		/// </summary>
		internal Component AddComponent(Type type, bool headless, object[] args)
		{
			// A null args array is replaced by an empty one. A null result from the factory is
			// returned as it is, without any attach step.
			var component = ComponentAssemblies.CreateInstance(this, type, headless, args ?? new object[] { });
			if (component != null)
			{
				bool success = false;
				try
				{
					// The component takes over this object's Unordered flag before it is attached.
					component.SetFlag(Component.FlagsType.Unordered, GetFlag(FlagsType.Unordered));
					((IEngineFriendComponent) component).Attach();
					component.Enabled = true;
					if (GetStatus(StatusFlags.Created))
						component.InvokeCreate();
					if (GetStatus(StatusFlags.Started))
						component.InvokeStart();
					if (GetStatus(StatusFlags.PostStarted))
						component.InvokePostStart();
					success = true;
				} finally
				{
					if (!success)
						RemoveComponent(component);
				}
			}
			return component;
		}

		/// <summary>
		/// Creates a component from a template, assigns it to this GameObject and returns it.
		/// </summary>
		/// <param name="template">The template to add.</param>
		/// <param name="context">The template context to use.</param>
		public Component AddComponent(TObject template,
			TemplateContext context = null)
		{
			// This object is pushed as the current instance on the context, so the template builds
			// the component onto it. The cast throws if the template yields something that is not
			// a Component.
			if (context == null)
				context = world.CreateTemplateContext();
			var headless = (World != null && World.Headless) || GameApplication.Instance?.Args?.Headless == true;
			context.PushInstance(this);
			return (Component)template.ToObject(null, context);
		}

		/// <summary>
		/// Creates a component from the list of registered assemblies in the engine, assigns it to this GameObject and returns it.
		/// </summary>
		/// <typeparam name="T">The type of the component to create and return.</typeparam>
		/// <param name="args">Any number of parameters to help constructing the component.</param>
		public T AddComponent<T>(params object[] args) where T : Component
		{
			// Returns null when creation failed or the created component is not a T.
			return AddComponent(typeof(T), args) as T;
		}

		/// <summary>
		/// Removes the given component from this GameObject.
		/// </summary>
		/// <param name="component">The component to delete.</param>
		public void RemoveComponent(Component component)
		{
            // Stop, disable and destroy run inside try, while dispose and detach run in finally,
            // so the component leaves the list even when a lifecycle callback throws.
            try
            {
				component.InvokeStop();
				component.Enabled = false;
				component.InvokeDestroy();
            }
            finally
			{
				(component as IDisposable)?.Dispose();
				((IEngineFriendComponent) component).Detach();
            }
		}

		/// <summary>
		/// Removes first component of given type from this GameObject.
		/// </summary>
		public void RemoveComponent<T>() where T : Component
		{
			RemoveComponent(this.GetComponent<T>());
		}

		/// <summary>
		/// Removes all components of given type from this GameObject.
		/// </summary>
		public void RemoveComponents<T>() where T : Component
		{
			// The matches are copied into an array first, because each removal changes the list
			// being enumerated.
			foreach (var component in this.GetComponents<T>().ToArray())
				RemoveComponent(component);
		}

		/// <summary>
		/// Called from the component's side when it detaches. The list removal fires the observer,
		/// which renumbers the remaining components and notifies the world and subscribers before
		/// the component is stopped.
		/// </summary>
		void IEngineFriendObject.DetachComponent(Component component)
		{
			components.Remove(component);
			component.InvokeStop();
		}

		/// <summary>
		/// Adds the component and brings it up to start and post-start when this object is already
		/// past them. Creation is left to the caller, as AddComponent does it.
		/// </summary>
		void IEngineFriendObject.AttachComponent(Component component)
		{
			components.Add(component);
			if (GetStatus(StatusFlags.Started)) component.InvokeStart();
			if (GetStatus(StatusFlags.PostStarted)) component.InvokePostStart();
		}

		/// <summary>
		/// Removes all components attached on this GameObject.
		/// </summary>
		public void RemoveAllComponents()
		{
			this.RemoveComponents<Component>();
		}

		/// <summary>
		/// Gets the rank of a specific Component amongst the components of the same type in this GameObject.
		/// </summary>
		/// <param name="component">Component instance.</param>
		public int GetComponentInstanceIndex(Component component)
		{
			// Counts earlier components of exactly the same type; subclasses are not counted.
			// Example: with the list [Mesh, Light, Mesh], the second Mesh gives 1. A component
			// that is not in the list gives the total count of its type.
			int numComponents = 0;
			Type type = component.GetType();

			for (int i = 0; i < components.Count; ++i)
			{
				Component current = components[i];
				if (current == component)
					break;
				if (current.GetType() == type)
					numComponents++;
			}
			return numComponents;
		}

		/// <summary>
		/// Gets the specific Component at index for the type passed in.
		/// </summary>
		/// <param name="componentType">Type of the component.</param>
		/// <param name="index">The index of the desired component.</param>
		/// <returns></returns>
		public Component GetComponentInstanceAt(Type componentType, int index)
		{
			// Inverse of GetComponentInstanceIndex: returns the index-th component whose exact
			// type matches, or null when there are not that many.
			int instanceIndex = 0;

			for (int i = 0; i < components.Count; ++i)
			{
				Component current = components[i];
				if (current.GetType() == componentType)
				{
					if (instanceIndex == index)
						return current;
					instanceIndex++;
				}
			}

			return null;
		}

		/// <summary>
		/// Gets the first Component in this GameObject of the given type.
		/// </summary>
		/// <param name="type">The type of the Component to return.</param>
		public object GetComponent(Type type)
		{
			// Uses IsAssignableFrom, so subclasses and interface implementations match. Returns
			// null when nothing matches.
			for (int i = 0, count = components.Count; i < count; ++i)
                if (type.IsAssignableFrom(components[i].GetType()))
					return components[i];
			return null;
		}

		/// <summary>
		/// Gets the first Component in this GameObject of the given type.
		/// </summary>
		/// <typeparam name="T">The type of the Component to return.</typeparam>
		public T GetComponent<T>() where T : class
		{
			for (int i = 0, count = components.Count; i < count; ++i)
				if (components[i] is T)
					return components[i] as T;
			// When nothing matches, the fallback is PlaceholderComponent's result cast with as,
			// which yields null if that result is not a T.
			return PlaceholderComponent(typeof(T)) as T;
		}

		/// <summary>
		/// Gets all Component in this GameObject of the given type.
		/// </summary>
		/// <typeparam name="T">The type of the Component to return.</typeparam>
		public IEnumerable<T> GetComponents<T>() where T : class
		{
			// Lazy: the list is scanned on each enumeration, and the count is read once when the
			// scan begins.
			for (int i = 0, count = components.Count; i < count; ++i)
				if (components[i] is T)
					yield return components[i] as T;
		}

		/// <summary>
		/// Gets all the components attached to itself and to its children. This operation can be potentially slow.
		/// </summary>
		[Browsable(false)]
		public IEnumerable<Component> AllComponents
		{
			get
            {
				// AllChildren starts with this object, so its own components come first, followed
				// by the descendants' components in depth-first order.
				foreach (var gameObject in AllChildren)
					for (int i = 0; i < gameObject.components.Count; i++)
						yield return gameObject.components[i];
			}
		}

		/// <summary>
		/// Gets all the components attached to itself and to its children. This operation can be potentially slow.
		/// </summary>
		[Browsable(false)]
		public IEnumerable<Component> AllActiveComponents
		{
			get
            {
				// EnumerateRecursively with Active skips inactive objects together with their
				// whole subtrees, and each component yielded must itself be Active.
				foreach (var gameObject in EnumerateRecursively(o => o.Active))
					for (int i = 0; i < gameObject.components.Count; i++)
                    {
						var component = gameObject.components[i];
						if (component.Active)
							yield return component;
					}
			}
		}

		/// <summary>
		/// Recursive counterpart of AllActiveComponents that fills a caller-supplied collection. It
		/// stops at any inactive object and adds the active components that pass the optional
		/// predicate, in depth-first order.
		/// </summary>
		public void CollectAllActiveComponents(ICollection<Component> collection, Func<Component, bool> predicate = null)
		{
			if (GetStatus(StatusFlags.Active))
			{
				int count = components.Count;
				for (int i = 0; i < count; i++)
				{
					var component = components[i];
					if (component.Active)
						if (predicate == null || predicate(component))
							collection.Add(component);
				}
				count = children.Count;
				for (int i = 0; i < count; i++)
					children[i].CollectAllActiveComponents(collection, predicate);
			}
		}

		/// <summary>
		/// Gets the rank of a specific Component in this GameObject.
		/// </summary>
		/// <param name="component">Component instance.</param>
		/// <returns>The rank of the Component in this GameObject.</returns>
		public int GetComponentIndex(Component component)
		{
			return components.IndexOf(component);
		}

		/// <summary>
		/// Changes the rank of the Component in this GameObject.
		/// </summary>
		/// <param name="component">Component instance.</param>
		/// <param name="index">The new rank of the Component in this GameObject.</param>
		public void SetComponentIndex(Component component, int index)
		{
			// An index out of range, or equal to the current position, is ignored. Remove followed
			// by Insert sends the move through the observed list, so observers see a removal and
			// then an addition, and cached indexes are renumbered.
			var oldIndex = components.IndexOf(component);
			if (index != oldIndex && index >= 0 && index < components.Count)
			{
				// Use component list refresh rather than direct set.
				components.Remove(component);
				components.Insert(index, component);
			}
		}
		#endregion

		#region Children

		/// <summary>
		/// Gets a ReadOnlyCollection containing all direct child GameObjects of this GameObject.
		/// </summary>
		[Scriptable]
		[Browsable(false)]
		public IEnumerable<GameObject> Children { get { return children; } }

		/// <summary>
		/// Gets the number of direct child GameObjects of this GameObject.
		/// </summary>
		[Browsable(false)]
		public int ChildrenCount { get { return children.Count; } }

		/// <summary>
		/// Gets a GameObject using its Uid. Each GameObject has a unique uid.
		/// </summary>
		/// <param name="uid">The unique Uid of the GameObject.</param>
		public GameObject GetChildByUid(string uid, bool recursive = false)
		{
			// The recursive search starts with this object itself and walks depth-first. The
			// non-recursive search checks direct children only. Both return null when no id
			// matches.
			if (recursive)
			{
				for (var current = this; current != null; current = GetNext(current, this))
					if (string.Compare(current.NodeId, uid, StringComparison.Ordinal) == 0)
						return current;
				return null;
			}
            for (var i = 0; i < children.Count; i++)
            {
				var child = children[i];
				if (child.NodeId == uid)
					return child;
			}
			return null;
		}

		/// <summary>
		/// Gets a GameObject using its name.
		/// </summary>
		/// <param name="name">The name of the GameObject.</param>
		public GameObject GetChildByName(string name, bool recursive = false)
		{
			// Prefers a real match over a placeholder. The first placeholder with the name is
			// remembered and returned only when no real object is found, and PlaceholderChild is
			// the last fallback. This object itself is also tested.
			if (recursive)
			{
				GameObject blank = null;
				for (var current = this; current != null; current = GetNext(current, this))
					if (string.Compare(current.Name, name, StringComparison.Ordinal) == 0)
					{
						if (!current.IsPlaceholder)
							return current;
						blank ??= current;
					}
				return blank ?? PlaceholderChild(name);
			}
			// The direct-child search returns the first match by name, placeholder or not.
			for (var i = 0; i < children.Count; i++)
			{
				var child = children[i];
				if (child.Name == name)
					return child;
			}
			return PlaceholderChild(name);
		}

		/// <summary>
		/// Gets zero more more GameObjects using its name.
		/// </summary>
		/// <param name="name">The name of the GameObject.</param>
		/// <param name="recursive"></param>
		public IEnumerable<GameObject> GetChildrenByName(string name, bool recursive = false)
		{
			// Recursive mode uses AllChildren, which includes this object itself.
			return (recursive ? AllChildren : Children).Where(x => x.Name == name);
		}

		/// <summary>
		/// Browse the hierarchy stored in the GameObject, returning every gameobject found
		/// in a depth first order, starting with this GameObject.
		/// </summary>
		[Browsable(false)]
		public IEnumerable<GameObject> AllChildren
		{
			get
			{
				return GetAllChildren();
			}
		}

		/// <summary>
		/// Walks the subtree without recursion or an explicit stack. Forward order is pre-order,
		/// with parents before children. Reversed order starts at the deepest last descendant and
		/// steps back to this object. Example: A with children B (which holds C) and D gives
		/// A,B,C,D forward and D,C,B,A reversed.
		/// </summary>
		public IEnumerable<GameObject> GetAllChildren(bool reversed = false)
		{
			if (reversed)
			{
				var current = GetLast(this);
				while (current != null)
				{
					yield return current;
					current = GetPrevious(current, this);
				}
			}
			else
			{
				var current = this;
				while (current != null)
				{
					yield return current;
					current = GetNext(current, this);
				}
			}
		}

		/// <summary>
		/// Yields nothing when this object fails the predicate. Otherwise it is a pre-order walk
		/// that skips each descendant failing the predicate, together with its subtree.
		/// </summary>
		public IEnumerable<GameObject> EnumerateRecursively(Func<GameObject, bool> predicate)
		{
			if (predicate(this))
			{
				var current = this;
				while (current != null)
				{
					yield return current;
					current = GetNext(current, this, predicate);
				}
			}
		}

		/// <summary>
		/// Pre-order successor, bounded by root: the first child if there is one, otherwise climb
		/// until an ancestor has a later sibling, stopping at root. Example: in A(B(C), D) with
		/// root A, GetNext(C) climbs to B, which has the sibling D, and returns D. It relies on
		/// cachedIndex being current.
		/// </summary>
		static GameObject GetNext(GameObject current, GameObject root)
		{
			if (current.children.Count > 0) return current.children[0];

			while (current != root && current.cachedIndex >= current.parent.children.Count - 1)
				current = current.parent;

			return current != root ? current.parent.children[current.cachedIndex + 1] : null;
		}

		/// <summary>
		/// Same walk, but a candidate that fails the predicate is never entered: the search moves
		/// on to its next sibling or climbs further, as GetNext does.
		/// </summary>
		static GameObject GetNext(GameObject current, GameObject root, Func<GameObject, bool> predicate)
		{
			if (current.children.Count > 0)
			{
				current = current.children[0];
				if (predicate(current))
					return current;
			}

			// A root with no children, or with no accepted path below it, ends the walk here.
			if (current == root)
				return null;

			do
			{
				while (current.cachedIndex >= current.parent.children.Count - 1)
				{
					current = current.parent;
					if (current == root)
						return null;
				}
				current = current.parent.children[current.cachedIndex + 1];
			} while (!predicate(current));

			return current;
		}

		/// <summary>
		/// Deepest last descendant, which is the final object of a pre-order walk from current.
		/// </summary>
		static GameObject GetLast(GameObject current)
		{
			while (current.children.Count > 0)
				current = current.children[current.children.Count - 1];
			return current;
		}

		/// <summary>
		/// Pre-order predecessor, bounded by root. A first child's predecessor is its parent; any
		/// other object's predecessor is the deepest last descendant of its previous sibling.
		/// </summary>
		static GameObject GetPrevious(GameObject current, GameObject root)
		{
			if (current == root)
				return null;
			if (current.cachedIndex == 0)
				return current.parent;
			current = current.parent.children[current.cachedIndex - 1];
			while (current.children.Count > 0)
				current = current.children[current.children.Count - 1];
			return current;
		}

		public void DebugLog(int indent = 0)
		{
			foreach (var component in Components)
			{
			}

			foreach (var child in Children)
			{
				child.DebugLog(indent + 1);
			}
		}

		#endregion

		#region Editor Data

		private string name;

		/// <summary>
		/// Object's name.
		/// The engine and some components might use the name to reference objects.
		/// </summary>
		[Description("Object's name.\nThe engine and some components might use the name to reference objects.")]
		[AllowNull(false), NodeName, Category("000.Game Object"), AllowEmpty(false)]
		[TemplateIgnore(true)]
		public string Name
		{
			get
            {
				return name;
			}
			// Only stores the value and raises Changed when it differs. Uniqueness among siblings
			// is handled by SetName.
			set
            {
				if (name != value)
                {
					name = value;
					OnChanged();
				}
			}
		}

		/// <summary>
		/// Sets this GameObject's name.
		/// This method, unlike the Name property, guaranties that the name is unique amongst siblings. If there is a
		/// conflicting sibling, the non-conflicting name will be determined according to the specified <see cref="RenameMode"/>.
		/// </summary>
		public void SetName(string newName, RenameMode mode = RenameMode.Default)
		{
			// This object is passed as the exception, so keeping its current name never clashes
			// with itself.
			var parent = Parent;
			if (parent != null)
				newName = parent.GetUniqueName(newName, this, mode);
			Name = newName;
		}

		public void MakeNameUnique(RenameMode mode = RenameMode.Default)
		{
			SetName(name, mode);
		}

		/// <summary>
		/// Return a unique name amongst this object's children based on parameters.
		/// </summary>
		public string GetUniqueName(string name, IGameNode forNode = null, RenameMode mode = RenameMode.Default)
		{
			// Default becomes IncrementSmallest, and a free name is returned unchanged. Otherwise
			// any suffix from the last '#' is dropped, and then either a braced lower-case GUID is
			// appended or numbers from 2 upward are tried until one is free. Example: with Door
			// and Door#2 taken, asking for Door#2 gives base Door, then Door#2 taken, then Door#3.
			if (mode == RenameMode.Default)
				mode = RenameMode.IncrementSmallest;
			if (mode == RenameMode.NoRename || !IsNameTaken(name, forNode))
				return name;
			var namebase = name;
			int hash = name.LastIndexOf('#');
			if (hash != -1) namebase = namebase.Substring(0, hash);
			if (mode == RenameMode.Guid)
				return namebase + '#' + Guid.NewGuid().ToString("B").ToLower();
			var builder = new System.Text.StringBuilder(namebase.Length + 10);
			var newname = "";
			builder.Append(namebase);
			builder.Append('#');
			var index = namebase.Length + 1;
			var exists = true;
			var idx = 2;
			while (exists)
			{
				// The number goes in after '#' and is removed after each probe, so between
				// iterations the builder always holds the base plus '#'.
				builder.Insert(index, idx);
				newname = builder.ToString();
				exists = IsNameTaken(newname, forNode);
				builder.Remove(index, newname.Length - index);
				idx++;
			}
			return newname;
		}

		/// <summary>
		/// Returns true if this GameObject has an child or component with the specified name.
		/// </summary>
		public bool IsNameTaken(string name, IGameNode except = null)
		{
			// Children and components share one name space. Children that cannot be saved are
			// ignored, while every component counts, and the except node never conflicts with
			// itself.
			var count = children.Count;
			for (int i = 0; i < count; i++)
			{
				var child = children[i];
				if (child.CanSave && child.Name == name && child != except)
					return true;
			}
			count = components.Count;
			for (int i = 0; i < count; i++)
			{
				var component = components[i];
				if (component.Name == name && component != except)
					return true;
			}
			return false;
		}

		public IEnumerable<IGameNode> Nodes
		{
			// Children first, then components.
			get { return children.Concat<IGameNode>(components); }
		}

		[Category("000.Game Object")]
		[Description("Set if the object, its children and components are enabled.\nDisabled objects will not be visible and won't get updated.")]
		public bool Enabled
		{
			get
            {
				return GetStatus(StatusFlags.Enabled);
			}
			// Updates the status bit, then the native node, then recomputes Active for this object
			// and its subtree. Setting the current value does nothing.
			set
            {
				if (GetStatus(StatusFlags.Enabled) != value)
                {
					SetStatus(StatusFlags.Enabled, value);
					SetEnabled_private(value);
					UpdateActive();
				}
			}
		}

		/// <summary>
		/// Changes only the native enabled state and leaves the managed Enabled status untouched.
		/// It cannot show an object whose Enabled is false.
		/// </summary>
		public void SetVisibleDebug(bool visible)
		{
			SetEnabled_private(visible && Enabled);
		}

		GameObject IGameNode.ParentNode
		{
			get
            {
				return Parent;
			}
		}

		/// <summary>
		/// Locks the object and prevent it from being edited.
		/// </summary>
		/// <remarks>Does not apply to child objects and components</remarks>
		[Category("000.Game Object"), AllowLockedEdit, Description("Locks the object and prevent it from being edited.")]
		public bool Locked
		{
			get
            {
				return GetStatus(StatusFlags.Locked);
			}
			set
            {
				if (GetStatus(StatusFlags.Locked) != value)
                {
					SetStatus(StatusFlags.Locked, value);
					OnLockedChanged();
				}
			}
		}

		/// <summary>
		/// True if this object or any ancestor has its own Locked bit set.
		/// </summary>
		public bool IsLocked()
		{
			return Locked || Parent != null && Parent.IsLocked();
		}

		bool ILockable.Locked { get { return IsLocked(); } }

		event System.EventHandler lockedChanged;

		event System.EventHandler ILockable.LockedChanged
		{
			add
			{
				lockedChanged += value;
			}
			remove
			{
				lockedChanged -= value;
			}
		}

		/// <summary>
		/// Every component and descendant is told, because their effective lock depends on this
		/// object's. Then LockedChanged and Changed are raised here.
		/// </summary>
		protected virtual void OnLockedChanged()
		{
			foreach (var component in components)
				component.OnLockedChanged();

			foreach (var child in children)
				child.OnLockedChanged();

			lockedChanged?.Invoke(this, System.EventArgs.Empty);
			OnChanged();
		}

		public bool IsEditorOnly()
		{
			return EditorOnly || Parent != null && Parent.IsEditorOnly();
		}

		/// <summary>
		/// Finds the common ancestors, adds one "../" per level that relativeTo sits below the
		/// nearest one, then appends names down to this object. Example: this /A/B/C relative to
		/// /A/D gives the common ancestor A, one "../", then "B/C/", trimmed to "../B/C". Returns
		/// null across worlds or when there is no common ancestor, and "." for the object itself.
		/// </summary>
		public string GetRelativePath(GameObject relativeTo)
		{
			if (relativeTo == null || relativeTo.World != World)
				return null;
			if (relativeTo == this)
				return '.'.ToString();
			var path = "";
			var parents = ParentsAndSelf.Intersect(relativeTo.ParentsAndSelf);
			if (!parents.Any())
				return null;
			for (int i = 0, count = relativeTo.ParentsAndSelf.Count() - parents.Count(); i < count; i++)
				path += "../";
			var current = this;
			var curPath = "";
			while (current != parents.First())
            {
				curPath = current.Name + "/" + curPath;
				current = current.Parent;
			}
			path += curPath;
			// Trim end
			path = path.Remove(path.Length - 1);
			return path;
		}

		/// <summary>
		/// Changes or gets the parent of the object. Objects can't be parent of themselves.
		/// </summary>
		[Browsable(false)]
		[TemplateIgnore(true)]
		public GameObject Parent
		{
			get
            {
				return parent;
			}
			// Reparenting keeps lifecycle state consistent with the new parent. Before the move, a
			// started object is stopped if the new parent has not started, and an active one is
			// deactivated if it will not stay active. After the move, the matching steps
			// reactivate or restart it. These steps apply only to objects already created.
			set
            {
				if (value == parent)
					return;

				if (value != null && value.World != world)
					throw new InvalidOperationException("Can't reparent to a different world.");

				if (value == this)
					throw new InvalidOperationException("Can't reparent to self.");

				// Rejects cycles by checking the new parent's ancestors for this object.
				if (value != null && value.Parents.Contains(this))
					throw new InvalidOperationException("Can't reparent to a descendent object.");

				// Both values come from the target parent. The first says whether this object will
				// be active there: it must be enabled, and either be a scene root or have an
				// active target. The second says whether the target has started.
				var wasEnabled = GetStatus(StatusFlags.Enabled) && (IsSceneRoot || (value != null && value.GetStatus(StatusFlags.Active)));
				var wasStarted = value != null && value.GetStatus(StatusFlags.Started);

				if (GetStatus(StatusFlags.Created))
                {
					if (GetStatus(StatusFlags.Started) && !wasStarted)
                    {
						OnStop();
                    }

					if (GetStatus(StatusFlags.Active) && !wasEnabled)
                    {
						SetActive(false);
					}
				}

				// Leaving the tree clears Rooted here. Joining a parent copies Rooted from it
				// further down.
				if (value == null)
                {
					SetStatus(StatusFlags.Rooted, false);
				}

				// Removal fires the old parent's observer, which renumbers the siblings and, if
				// that parent is rooted, raises removal events for the whole subtree.
				if (parent != null)
					parent.children.Remove(this);
				parent = value;
				OnChanged();
				// The native node is relinked before the new parent's list changes. A zero pointer
				// detaches it on the native side.
				OnParentChanged_private(parent != null ? parent.self : IntPtr.Zero);
				if (parent != null)
                {
					// Rooted is copied before Add so that the add observer sees the right state.
					// When the parent is rooted, the observer raises added events down the whole
					// subtree.
					SetStatus(StatusFlags.Rooted, parent.GetStatus(StatusFlags.Rooted));
					parent.children.Add(this);
				}

				if (GetStatus(StatusFlags.Created))
                {
					if (!GetStatus(StatusFlags.Active) && wasEnabled)
                    {
						SetActive(true);
					}

					if (!GetStatus(StatusFlags.Started) && wasStarted)
                    {
						// Start comes before post-start, mirroring creation, and each checks that
						// the parent has reached that stage.
						OnStart();
						OnPostStart();
					}
				}
			}
		}

		/// <summary>
		/// Changes or gets the parenting order of this object in its parent's children-list.
		/// </summary>
		[Browsable(false)]
		[TemplateIgnore(true)]
		public int ChildIndex
		{
			// Written by the list that holds this object. That list checks the slot actually holds
			// this object before trusting the value.
			get { return childIndex; }
			// Values past the end are clamped to the last slot, and negative values are ignored.
			// The move is a Remove followed by an Insert on the parent's list, so observers see
			// both. Example: with three siblings, setting 10 moves the object to index 2.
			set
			{
				if (parent == null)
					return;
				value = value < parent.children.Count ? value : parent.children.Count - 1;
				if (parent != null && value != ChildIndex && value >= 0)
				{
					parent.children.Remove(this);
					parent.children.Insert(value, this);
				}
			}
		}

		/// <summary>
		/// Gets all objects in the ancestry of this GameObject, including the parent, the parent's parent, etc.
		/// </summary>
		[Browsable(false)]
		public IEnumerable<GameObject> Parents
		{
			get
            {
				// Lazy walk up the tree, nearest ancestor first, without this object.
				var current = Parent;
				while (current != null)
                {
					yield return current;
					current = current.Parent;
				}
			}
		}

		/// <summary>
		/// Gets all objects in the ancestry of this GameObject, including the parent, the parent's parent, etc.
		/// This object is included as well.
		/// </summary>
		public IEnumerable<GameObject> ParentsAndSelf
		{
			get
            {
				var current = this;
				while (current != null)
                {
					yield return current;
					current = current.Parent;
				}
			}
		}

		/// <summary>
		/// Gets the World containing this GameObject.
		/// </summary>
		[Browsable(false), TemplateIgnore(true)]
		public World World
		{
			get
            {
				return world;
			}
		}

		/// <summary>
		/// Return the GameObject containing the given Component or the argument itself if its a GameObject
		/// </summary>
		/// <param name="obj">A Component or a GameObject</param>
		public static GameObject Of(object obj)
        {
			// Null and unrelated types give null.
			if (obj == null)
				return null;

			if (obj is GameObject)
				return (GameObject)obj;

			if (obj is Component)
				return ((Component)obj).GameObject;

			return null;
		}

		public enum Space
		{
			World,
			Object
		}

		public void Translate(Vector3 translation, Space space = Space.World)
		{
			// In object space the offset is first rotated by the world rotation, so (0,0,1) moves
			// along the object's own axis. Scale is not applied to the offset.
			translation = space == Space.Object ? WorldRotation * translation : translation;

			WorldPosition += translation;
		}

		public void Rotate(Quaternion rotation, Space space = Space.World)
		{
			// An object-space rotation r is conjugated as W·r·W⁻¹ and then premultiplied, so the
			// result is W·r: r applied in the object's own frame.
			rotation = space == Space.Object ? WorldRotation * rotation * WorldRotation.Inverse() : rotation;

			WorldRotation = rotation * WorldRotation;
		}

		public void LookAt(GameObject gameObject)
		{
			LookAt(gameObject.WorldPosition, Vector3.Up);
		}

		public void LookAt(Vector3 position)
		{
			LookAt(position, Vector3.Up);
		}

		public void LookAt(Vector3 position, Vector3 up)
		{
			// The world-space direction to the target is normalized and turned into a world
			// rotation around the given up vector. The position does not change.
			Vector3 eyeVector = position - WorldPosition;
			eyeVector = eyeVector.GetNormalized();

			WorldRotation = Quaternion.LookRotation(eyeVector, up);
		}

		public void BeginTransformUpdate()
		{
		}

		public void EndTransformUpdate()
		{
		}

		[Category("010.Transforms")]
		[Description("Object local translation, relative to it's parent.")]
		public Vector3 LocalPosition
		{
			get { return LocalPosition_private; }
			set { LocalPosition_private = value; }
		}

		[Category("010.Transforms")]
		[Description("Object local rotation quaternion, relative to it's parent.")]
		public Quaternion LocalRotation
		{
			get { return LocalRotation_private; }
			set { LocalRotation_private = value; }
		}

		[Browsable(false)]
		[TemplateIgnore(true)]
		public string NodeId
		{
			get { return NodeId_private; }
			set { NodeId_private = value; }
		}

		[Browsable(false)]
		[TemplateIgnore(true)]
		public Transform LocalTransform
		{
			get
			{
				// Assembled from three separate native reads.
				return new Transform() { Scale = LocalScale_private, Rotation = LocalRotation_private, Translation = LocalPosition_private };
			}
			set
			{
				// Written as three separate native calls, in the order translation, scale,
				// rotation.
				LocalPosition_private = value.Translation;
				LocalScale_private = value.Scale;
				LocalRotation_private = value.Rotation;
			}
		}

		[Browsable(false)]
		[TemplateIgnore(true)]
		public Transform WorldTransform
		{
			get
			{
				return new Transform() { Scale = WorldScale_private, Rotation = WorldRotation_private, Translation = WorldPosition_private };
			}
			set
			{
				WorldPosition_private = value.Translation;
				WorldScale_private = value.Scale;
				WorldRotation_private = value.Rotation;
			}
		}

		[ScaleVector]
		[Category("010.Transforms")]
		[Description("Object local scale, relative to it's parent.")]
		public Vector3 LocalScale
		{
			get { return LocalScale_private; }
			set { LocalScale_private = value; }
		}

		public Vector3 AppliedScale
		{
			// Read-only world scale, taken from the same native value as WorldScale_private.
			get { return WorldScale_private; }
		}

		[TemplateIgnore(true)]
		[TemplatePropertyDependency("LocalPosition")]
		[Description("Object translation, relative to the world.")]
		[Category("010.Transforms")]
		public Vector3 WorldPosition
		{
			get { return WorldPosition_private; }
			set { WorldPosition_private = value; }
		}

		[Category("010.Transforms")]
		[TemplateIgnore(true)]
		[TemplatePropertyDependency("LocalRotation")]
		[Description("Object rotation quaternion, relative to the world.")]
		public Quaternion WorldRotation
		{
			get { return WorldRotation_private; }
			set { WorldRotation_private = value; }
		}

		public Vector3 ObjectToObject(GameObject targetSpace, Vector3 vector)
		{
			// Goes through world space: from this object's local point to world, then into
			// targetSpace's local frame.
			return targetSpace.WorldToObject(ObjectToWorld(vector));
		}

		public unsafe void ObjectToObject(GameObject targetSpace, Vector3[] vectors)
		{
			// The array is pinned once and converted in place twice, so on return it holds the
			// points in targetSpace.
			fixed (Vector3* pointer = vectors)
			{
				ObjectToWorld_private(new IntPtr(pointer), vectors.Length);
				targetSpace.WorldToObject_private(new IntPtr(pointer), vectors.Length);
			}
		}

		public unsafe void ObjectToWorld(Vector3[] vectors)
		{
			// In-place batch conversion. The array is pinned so native code can overwrite its
			// elements.
			fixed (Vector3* pointer = vectors)
			{
				ObjectToWorld_private(new IntPtr(pointer), vectors.Length);
			}
		}

		public unsafe void RotateObjectToWorld(Vector3[] vectors)
		{
			fixed (Vector3* pointer = vectors)
			{
				RotateObjectToWorld_private(new IntPtr(pointer), vectors.Length);
			}
		}

		public unsafe void WorldToObject(Vector3[] vectors)
		{
			fixed (Vector3* pointer = vectors)
			{
				WorldToObject_private(new IntPtr(pointer), vectors.Length);
			}
		}

		#endregion

		internal static Type ComponentTypeFromNodeType(SceneNodeType nodeType)
		{
			// Maps native scene node kinds to component classes. LightComponent nodes map to
			// EmbeddedLightComponent, and any kind not listed throws InvalidOperationException.
			switch (nodeType)
			{
				case SceneNodeType.MaterialComponent: return typeof(MaterialComponent);
				case SceneNodeType.EmbeddedAnimatorComponent: return typeof(EmbeddedAnimatorComponent);
				case SceneNodeType.MeshComponent: return typeof(MeshComponent);
				case SceneNodeType.LightComponent: return typeof(EmbeddedLightComponent);
				case SceneNodeType.CameraComponent: return typeof(CameraComponent);
				case SceneNodeType.BillboardComponent: return typeof(BillboardComponent);
				case SceneNodeType.ParticleSystemComponent: return typeof(ParticleSystemComponent);
				case SceneNodeType.ParticleSystem3Component: return typeof(ParticleSystem3Component);
				case SceneNodeType.GravityForceComponent: return typeof(GravityForceComponent);
				case SceneNodeType.DeflectorForceComponent: return typeof(DeflectorForceComponent);
				case SceneNodeType.VortexForceComponent: return typeof(VortexForceComponent);
				case SceneNodeType.WindForceComponent: return typeof(WindForceComponent);
				case SceneNodeType.SnapComponent: return typeof(SnapComponent);
				case SceneNodeType.NodeBinderComponent: return typeof(NodeBinderComponent);
				default: throw new InvalidOperationException("Invalid SceneNode type.");
			}
		}

		#region Transforms

		internal virtual void BindToSceneNode(IntPtr sceneNode)
		{
            // A zero handle creates a new node in this world; otherwise the existing node is
            // adopted without keeping its children. Either way, the user data wrapper is refreshed
            // from the bound node.
            if (sceneNode != IntPtr.Zero)
                BindToExistingSceneNode_private(sceneNode, keepChildren: false);
            else
                BindToNewSceneNode_private(((INativeReference)World).Self);
            sceneNodeUserData = SceneNodeUserData.FromHandle(SceneNodeUserData_private);
		}

        internal void BindToExistingSceneNode(IntPtr sceneNode, bool keepChildren)
	    {
            // After rebinding, the native parent link is cleared and then set again to the managed
            // parent, so the new node follows the managed hierarchy.
            BindToExistingSceneNode_private(sceneNode, keepChildren);
            sceneNodeUserData = SceneNodeUserData.FromHandle(SceneNodeUserData_private);
            var parent = Parent;
            OnParentChanged_private(IntPtr.Zero);
            OnParentChanged_private(parent != null ? parent.self : IntPtr.Zero);
	    }

		internal virtual void RelinkNativeParent()
		{
			OnParentChanged_private(parent != null ? parent.self : IntPtr.Zero);
		}

		private void UpdateActive(bool forceRootUpdate = false)
		{
			// Active needs Created and Enabled, plus either scene-root status or an active parent.
			// forceRootUpdate makes SetActive walk the subtree even when this object's bit already
			// has the computed value.
			var newActive = GetStatus(StatusFlags.Created) && GetStatus(StatusFlags.Enabled) && (IsSceneRoot || (Parent != null && parent.GetStatus(StatusFlags.Active)));
			SetActive(newActive, forceRootUpdate);
		}

		private void SetActive(bool newActive, bool forceRootUpdate = false)
		{
			// Walks the subtree, setting the bit, raising Changed and refreshing component
			// activity on each object. A descendant is entered only if it is enabled, created and
			// not already at the new value, so a disabled branch keeps its state and its subtree
			// is skipped.
			if ((GetStatus(StatusFlags.Active) != newActive) || forceRootUpdate)
			{
				GameObject current = this;
				while (current != null)
				{
					current.SetStatus(StatusFlags.Active, newActive);
					current.OnChanged();
					for (int i = 0; i < current.components.Count; i++)
						current.components[i].UpdateActive();
					current = GetNext(current, this, o => o == this || (o.GetStatus(StatusFlags.Enabled) && o.GetStatus(StatusFlags.Created) && o.GetStatus(StatusFlags.Active) != newActive));
				}
			}
		}

		private void OnCreate(IProgress<float> progress = null)
		{
			// Runs only when there is no parent or the parent is created, and this object is
			// neither created, destroyed nor suspended. Components are created before children,
			// then Active is computed for the subtree. Progress steps by 1/children; example: 4
			// children report 0.25, 0.5, 0.75, 1.0.
			if (parent == null || parent.GetStatus(StatusFlags.Created))
			{
				if (!GetStatus(StatusFlags.Created) && !GetStatus(StatusFlags.Destroyed) &&
				    !GetStatus(StatusFlags.SuspendCreate))
				{
					SetStatus(StatusFlags.Created, true);
					for (int i = 0; i < components.Count; i++)
						components[i].InvokeCreate();

					float inc = children.Count > 0 ? 1.0f / children.Count : 0.0f;
					float p = 0.0f;
					for (int i = 0; i < children.Count; i++)
						{
							children[i].OnCreate();
							if (progress != null)
							{
								p += inc;
								progress.Report(p);
							}
						}

					UpdateActive(true);
				}
			}
		}

		private void OnDestroy()
		{
			// Disables and stops the subtree, then marks each created, not yet destroyed object as
			// destroyed in reverse pre-order. Children are handled before parents, and components
			// from last to first.
			if (!GetStatus(StatusFlags.Created) || GetStatus(StatusFlags.Destroyed))
				return;

			Enabled = false;
			OnStop();
			foreach (var c in EnumerateRecursively(o => o.GetStatus(StatusFlags.Created) && !o.GetStatus(StatusFlags.Destroyed)).Reverse())
			{
				c.SetStatus(StatusFlags.Created, false);
				c.SetStatus(StatusFlags.Destroyed, true);
				// The second bound check stops the loop from reading past the end if InvokeDestroy
				// removes components during it.
				for (int i = c.components.Count - 1; i >= 0 && i < c.components.Count; i--)
					c.components[i].InvokeDestroy();
			}
		}

		internal void OnStart(IProgress<float> progress = null)
		{
			// A scene root starts only once the world has started; any other object starts only
			// after its parent has. Components start before the Started bit is set and before the
			// children start.
			bool isWorldStarted = IsSceneRoot && world.Started;
			if (GetStatus(StatusFlags.Created) && !GetStatus(StatusFlags.Started))
			{
				if (isWorldStarted || (parent != null && parent.GetStatus(StatusFlags.Started)))
				{
					for (int i = 0; i < components.Count; i++)
						components[i].InvokeStart();
					SetStatus(StatusFlags.Started, true);
					float inc = children.Count > 0 ? 1.0f / children.Count : 0.0f;
					float p = 0.0f;
					for (int i = 0; i < children.Count; i++)
						{
							children[i].OnStart();
							if (progress != null)
							{
								p += inc;
								progress.Report(p);
							}
						}
				}
			}
		}

		internal void OnPostStart(IProgress<float> progress = null)
		{
			bool isWorldStarted = IsSceneRoot && world.Started;
			// Same gating as OnStart, applied to PostStarted. It also requires this object to be
			// created and started.
			if (GetStatus(StatusFlags.Created) && GetStatus(StatusFlags.Started) && !GetStatus(StatusFlags.PostStarted))
			{
				if (isWorldStarted || (parent != null && parent.GetStatus(StatusFlags.PostStarted)))
				{
					for (int i = 0; i < components.Count; i++) components[i].InvokePostStart();
					SetStatus(StatusFlags.PostStarted, true);
					float inc = children.Count > 0 ? 1.0f / children.Count : 0.0f;
					float p = 0.0f;
					for (int i = 0; i < children.Count; i++)
						{
							children[i].OnPostStart();
							if (progress != null)
							{
								p += inc;
								progress.Report(p);
							}
						}
				}
			}
		}

		internal void OnStop()
		{
			// Reverse of start: children stop first, from last to first, then both start bits
			// clear, then components stop from last to first. Does nothing if the object has not
			// started.
			if (GetStatus(StatusFlags.Started))
			{
				for (int i = children.Count - 1; i >= 0; i--)
					children[i].OnStop();
				SetStatus(StatusFlags.Started, false);
				SetStatus(StatusFlags.PostStarted, false);

				for (int i = components.Count - 1; i >= 0; i--)
					components[i].InvokeStop();
			}
		}

		public void FinishCreate(IProgress<float> progress = null)
		{
			// Acts only on a suspended object. The progress range is split into three equal slices
			// for create, start and post-start. The children's own calls get no reporter, so each
			// slice advances one step per direct child.
			if (GetStatus(StatusFlags.SuspendCreate))
			{
				SetStatus(StatusFlags.SuspendCreate, false);
				OnCreate(ChildProgress.FromParent(progress, 0.0f, 0.33f));
				OnStart(ChildProgress.FromParent(progress, 0.33f, 0.33f));
				OnPostStart(ChildProgress.FromParent(progress, 0.66f, 0.33f));
			}
		}

		internal void Uncreate()
		{
			// Resets the object to suspended and not created, so a later FinishCreate replays the
			// lifecycle. Active and Destroyed keep their values.
			SetStatus(StatusFlags.Created, false);
			SetStatus(StatusFlags.Started, false);
			SetStatus(StatusFlags.PostStarted, false);
			SetStatus(StatusFlags.SuspendCreate, true);
		}

		/// <summary>
		/// An object is active if and only if it, its parent, and its containing world are all active.
		/// </summary>
		[TemplateIgnore(true)]
		public bool Active
		{
			get
            {
				return GetStatus(StatusFlags.Active);
			}
		}

		/// <summary>
		/// Gets whether this object has been destroyed.
		/// </summary>
		[TemplateIgnore(true)]
		public bool Destroyed
		{
			get
            {
				return GetStatus(StatusFlags.Destroyed);
			}
		}
		#endregion

		#region Template
		private void InitTemplate()
		{
			// Only the first GameObject constructed fills the shared default template; later ones
			// skip this.
			if (defaultTemplate == null)
				defaultTemplate = TObject.FromObject(this);
		}

		[TemplateIgnore(true)]
		[Browsable(false)]
		public bool IsSceneRoot
		{
			get
            {
				return GetFlag(FlagsType.IsSceneRoot);
			}
			internal set
            {
				// Marks the object as a root, sets Rooted to match, and recomputes Active, since a
				// root can be active without an active parent.
				SetFlag(FlagsType.IsSceneRoot, value);
				SetStatus(StatusFlags.Rooted, value);
				UpdateActive();
			}
		}

		public GameObject GetColladaRoot()
		{
			// Climbs through parents while they are Collada nodes but not the Collada root.
			// Returns null for an object that is not a Collada node.
			if (IsColladaNode())
			{
				if (!IsColladaRoot())
				{
					return Parent.GetColladaRoot();
				}

				return this;
			}

			return null;
		}

		public bool IsColladaNode()
		{
			return (this.IsTemplated() && this.GetDeclaringTemplate().IsColladaNode());
		}

		public bool IsColladaRoot()
		{
			return (IsColladaNode() && this.GetDeclaringTemplate().IsRoot);
		}

		public string GetColladaFileName()
		{
			if (!this.IsTemplated())
			{
				return null;
			}

			return this.GetDeclaringTemplate().SourceName;
		}

        public Material GetColladaMaterial(string name)
        {
            IntPtr materialHandle = GetColladaMaterial_private(name);

            if (materialHandle == IntPtr.Zero) return null;

            return Material.FromHandle(materialHandle, false);
        }

        public bool SetColladaMaterial(string name, Material material)
        {
            // Passes the material's native handle. The native result tells whether the material
            // was set.
            return SetColladaMaterial_private(name, material.Handle);
        }

		[Browsable(false), TemplateIgnore(true)]
		public TObject DefaultTemplate
		{
			get { return defaultTemplate; }
		}

		[Browsable(false)]
		public TObject Template
		{
			get { return template; }
		}

		[Browsable(false), TemplateIgnore(true)]
		TObject ITemplatable.Template
		{
			get { return template; }
			set
			{
				// Assigning the same template does nothing. Otherwise the change handlers move
				// from the old template to the new one.
				if (template == value)
					return;
				var oldTemplate = template;
				template = value;
				OnTemplateChanged(oldTemplate, template);
			}
		}

		void OnTemplateChanged(TNode oldTemplate, TNode newTemplate)
		{
			// Change tracking is wired only when the application supports data changes. The
			// template's declaring base is watched for base swaps, and a root template is also
			// watched for reference swaps; both lead to TemplateChanged.
			if (GameApplication.Instance.SupportsDataChanged)
			{
				if (oldTemplate != null)
				{
					var oldBase = oldTemplate?.DeclaringBase();
					if (oldBase != null)
						oldBase.BaseChanged -= template_BaseChanged;
					oldTemplate.ReferenceChanged -= template_ReferenceChanged;
				}
				if (newTemplate != null)
				{
					var newBase = newTemplate?.DeclaringBase();
					if (newBase != null)
						newBase.BaseChanged += template_BaseChanged;
					if (newTemplate.IsRoot)
						newTemplate.ReferenceChanged += template_ReferenceChanged;
				}
			}
			OnChanged();
		}

		void TemplateChanged(TNode oldReference, TNode newReference)
		{
			// While the world is loading, the call is deferred to LoadedScene, and the handler
			// unsubscribes itself before running, so the deferral fires once.
			if (World.PlayMode == PlayMode.Loading)
			{
				EventHandler<World.LoadingEventArgs> handler = null;
				handler = (s, e) =>
				{
					World.LoadedScene -= handler;
					TemplateChanged(oldReference, newReference);
				};
				World.LoadedScene += handler;
				return;
			}

			// The status of every object in the subtree is saved before Uncreate so it can be
			// restored during pruning.
			var goStatus = new Dictionary<GameObject, StatusFlags>();
			foreach (var go in AllChildren)
			{
				goStatus[go] = go.statusFlags;
				go.Uncreate();
			}

			// An owner-side template context captures this object's current overrides, renamed to
			// the base's name.
			var templateContext = new TemplateContext(ownerSide: true);
			templateContext.ExternalReferenceRoot = World.Root;
			var localOverrides = CreateOverrideTemplate(templateContext);
			localOverrides.Name = localOverrides.Base.Name;
			
			// Check that we are converting from one root to another one
			if (localOverrides.DeclaredBase == oldReference)
				localOverrides.DeclaredBase = newReference;

			// The context pushes the ancestors up to the outermost templated instance, so the
			// overrides resolve against the right chain of instances.
			var context = CreateOverrideTemplateContext();
			context.ExternalReferenceRoot = World.Root;
			// A Collada reload is requested when the old reference is a Collada node itself, or
			// when the source names of ColladaUID-annotated nodes in the two base chains differ in
			// content or order.
			var isCollada = ((TObject)oldReference).IsColladaNode();
			if (!isCollada)
			{
				var oldColladaReferences =
					oldReference.BasesAndSelf().Where(n => n.HasAnnotation("ColladaUID")).Select(n => n.SourceName);
				var newColladaReferences =
					newReference.BasesAndSelf().Where(n => n.HasAnnotation("ColladaUID")).Select(n => n.SourceName);
				if (!oldColladaReferences.SequenceEqual(newColladaReferences))
					isCollada = true;
			}
			if (isCollada)
				context["ReloadCollada"] = true;
			localOverrides.ApplyTo(this, ApplyOptions.ExcludeModifiedContent | ApplyOptions.UpdateBase, context);

			// Destroy duplicated children by prunning obsolete instance
			var pruning = new PruningOptions(ApplyOptions.Instanced)
			{
				DeleteUnrootedNodes = (instance, child, childName) =>
				{
					// Restore status after prunning has completed
					var go = child as GameObject;
					// statusFlags is written directly, bypassing SetStatus, so OnStatusChanged is
					// raised by hand, with this object as the sender.
					if (go != null)
						foreach (var c in go.AllChildren)
						{
							StatusFlags oldStatus = goStatus[c], newStatus = c.statusFlags;
							if (oldStatus != newStatus)
							{
								c.statusFlags = oldStatus;
								OnStatusChanged?.Invoke(this, null);
							}
						}
					return true;
				}
			};
			this.PruneInstance(pruning);

			this.BreakTopLevelTemplate();

			// Reverse pre-order clears SuspendCreate on descendants first. Their OnCreate waits
			// for the parent, so the lifecycle actually runs when the top object's FinishCreate
			// recurses into them.
			foreach (var go in GetAllChildren(reversed: true))
				go.FinishCreate();
		}

		void template_BaseChanged(TNode oldReference, TNode newReference)
		{
			TemplateChanged(oldReference, newReference);
		}

		void template_ReferenceChanged(TNode oldReference, TNode newReference)
		{
			// Skip reference changed when we are currently updating the template
			// and not dealing with an external change
			// this skip is used when we reassign a template to GameObject instead of using the CreateOverride
			if (template == null || template == newReference)
				return;

			TemplateChanged(oldReference, newReference);
		}

		TemplateContext CreateOverrideTemplateContext()
		{
			// Collects this object and its ancestors up to the first one whose template chain
			// contains the topmost root. It then pushes them outermost first and leaves this
			// object out. Template must be non-null here.
			var context = World.CreateTemplateContext();
			var topmostRoot = Template.Root;
			var objects = new List<ITemplatable>();
			for (GameObject current = this; current != null; current = current.Parent)
			{
				objects.Add(current);
				if (current.IsTemplated() && current.Template.BasesAndSelf().Any(x => x == topmostRoot))
					break;
			}
			for (int i = objects.Count - 1; i >= 1; i--)
				context.PushInstance(objects[i]);
			return context;
		}

		public TemplateContext CreateOverrideTemplateContextWithInstance()
		{
			// Same walk, but it pushes from this object outwards, includes this object, and
			// tolerates a null template.
			var context = World.CreateTemplateContext();
			var topmostRoot = Template?.Root;
			for (GameObject current = this; current != null; current = current.Parent)
			{
				context.PushInstance(current);
				if (current.IsTemplated() && current.Template.BasesAndSelf().Any(x => x == topmostRoot))
					break;
			}
			return context;
		}

		[Browsable(false), TemplateIgnore(true)]
		string ITemplatable.TemplateLayer
		{
			get { return templateLayer; }
			set
			{
				if (templateLayer != value)
				{
					templateLayer = value;
					OnChanged();
				}
			}
		}

		public void SetTemplateOverride(TName name, bool value)
		{
			// Changed fires only when the set actually changes, and the set is dropped once it is
			// empty.
			if (value)
			{
				if (overrides == null)
					overrides = new HashSet<TName>();
				if (overrides.Add(name))
					OnChanged();
			}
			else if (overrides != null)
			{
				if (overrides.Remove(name))
					OnChanged();
				if (overrides.Count == 0)
					overrides = null;
			}
		}

		public bool GetTemplateOverride(TName name)
		{
			if (overrides == null || overrides.Count == 0)
				return false;
			return overrides.Contains(name);
		}

		public IEnumerable<TName> GetTemplateOverrides()
		{
			return overrides ?? Enumerable.Empty<TName>();
		}

		IEnumerable<string> ITemplatable.GetTemplateChildren()
		{
			// Only savable children and components take part, children first.
			return Children.Where(o => o.CanSave).Select(o => o.Name).Concat(
				Components.Where(c => c.CanSave).Select(c => c.Name));
		}

		ITemplatable ITemplatable.GetTemplateChild(string name)
		{
			// Components are searched only when GetChildByName yields null.
			var go = GetChildByName(name);
			if (go != null)
				return go;
			var count = components.Count;
			for (int i = 0; i < count; i++)
			{
				Component component = components[i];
				if (component.Name == name)
					return component;
			}
			return null;
		}

		void ITemplatable.SetTemplateChild(string name, ITemplatable child)
		{
			// A null child removes the existing entry by destroying the object or removing the
			// component. A new GameObject without a parent is adopted and its creation finished.
			// Components and objects that already have a parent are left alone.
			var existing = ((ITemplatable)this).GetTemplateChild(name);
			if (existing != null && child == null)
			{
				if (existing is GameObject)
				((GameObject)existing).Destroy();
				else if (existing is Component)
					RemoveComponent((Component)existing);
			}
			else if (child is GameObject)
			{
				var go = (GameObject)child;
				if (go.Parent == null)
				{
					go.Parent = this;
					go.FinishCreate();
				}
			}
		}

		ITemplatable ITemplatable.GetTemplateParent()
		{
			return Parent;
		}

		[Browsable(false), TemplateIgnore(true)]
		ITemplateConverter ITemplatable.TemplateConverter { get; set; }
		#endregion

		#region API
		[Browsable(false), Scriptable]
		public Vector3 Front { get { return WorldRotation * Vector3.Front; } }

		[Browsable(false), Scriptable]
		public Vector3 Up { get { return WorldRotation * Vector3.Up; } }

		[Browsable(false), Scriptable]
		public Vector3 Right { get { return WorldRotation * Vector3.Right; } }

		public void SetFlag(FlagsType flag, bool value)
		{
			// Writing through Flags raises Changed, and OnFlagsChanged then receives the old and
			// new values.
			if (GetFlag(flag) != value)
			{
				var oldFlags = Flags;
				if (value)
					Flags |= flag;
				else
					Flags &= ~flag;
				if (oldFlags != Flags)
					OnFlagsChanged(oldFlags, Flags);
			}
		}

		public bool GetFlag(FlagsType flag)
		{
			return (Flags & flag) != 0;
		}

		public bool GetStatus(StatusFlags flag)
		{
			return (statusFlags & flag) != 0;
		}

		public void SetStatus(StatusFlags flag, bool value)
		{
			// Raises OnStatusChanged, with null args, only when the bit actually changes.
			if (GetStatus(flag) != value)
			{
				if (value)
					statusFlags |= flag;
				else
					statusFlags &= ~flag;
				OnStatusChanged?.Invoke(this, null);
			}
		}

		public event EventHandler OnStatusChanged;

		[TemplateIgnore(true), Browsable(false)]
		public bool KeepOnLoad
		{
			get { return GetFlag(FlagsType.KeepOnLoad); }
			set { SetFlag(FlagsType.KeepOnLoad, value); }
		}

		[Browsable(false), TemplateIgnore(true)]
		public bool EditorOnly
		{
			get { return GetFlag(FlagsType.EditorOnly); }
			set
            {
				// Setting EditorOnly also sets KeepOnLoad and clears CanSave, and clearing it
				// reverses all three. A KeepOnLoad set independently is therefore lost when
				// EditorOnly is cleared.
				SetFlag(FlagsType.EditorOnly, value);
				SetFlag(FlagsType.KeepOnLoad, value);
				SetFlag(FlagsType.CanSave, !value);
			}
		}

		[TemplateIgnore(true), Browsable(false)]
		public bool Pickable
		{
			get { return GetFlag(FlagsType.Pickable); }
			set { SetFlag(FlagsType.Pickable, value); }
		}

		[Browsable(false), TemplateIgnore(true)]
		public bool CanSave
		{
			get { return GetFlag(FlagsType.CanSave); }
			set { SetFlag(FlagsType.CanSave, value); }
		}

		protected virtual void OnFlagsChanged(FlagsType oldFlags, FlagsType newFlags)
		{
			// An EditorOnly toggle refreshes the render layers only when none were set explicitly,
			// because only then does OnRenderLayersChanged derive the layer from EditorOnly.
			if (oldFlags.HasFlag(FlagsType.EditorOnly) != newFlags.HasFlag(FlagsType.EditorOnly) && renderLayers == null)
				OnRenderLayersChanged();
			OnChanged();
		}

		protected virtual void OnChanged()
		{
			Changed?.Invoke(this, EventArgs.Empty);
		}

		[TemplateIgnore(false), Browsable(false)]
		public FlagsType Flags
		{
			get
            {
				return flags;
			}
			set
            {
				if (flags != value)
                {
					flags = value;
					OnChanged();
				}
			}
		}

        public Line3 WorldToObject(Line3 line)
        {
            return new Line3(WorldToObject(line.Start), WorldToObject(line.End));
        }

        public Line3 ObjectToWorld(Line3 line)
        {
            return new Line3(ObjectToWorld(line.Start), ObjectToWorld(line.End));
        }

		public SceneNodeUserData SceneNodeUserData
		{
			get { return sceneNodeUserData; }
		}

		public string RenderLayers
		{
			// The getter reads the native user data, while the setter compares against the
			// explicitly stored value. The two differ when EditorOnly supplies the layer.
			get { return sceneNodeUserData.RenderLayers; }
			set
            {
				if (renderLayers != value)
                {
					renderLayers = value;
					OnRenderLayersChanged();
				}
			}
		}

		public SceneNodeUserData GetEffectiveSceneNodeUserData()
		{
			// Climbs to the nearest object whose user data has at least one layer. Returns null
			// when no object up to the root has any.
			var go = this;
			while (go.SceneNodeUserData.GetLayerCount() == 0)
			{
				go = go.Parent;
				if (go == null)
					return null;
			}
			return go.SceneNodeUserData;
		}

		internal Boolean HasEffectiveRenderLayer(Int32 renderLayer)
		{
			// An object with no layers anywhere up its chain belongs to layer 0 only. Example:
			// with no layers set, HasEffectiveRenderLayer(0) is true and
			// HasEffectiveRenderLayer(3) is false.
			var userData = GetEffectiveSceneNodeUserData();
			if (userData == null)
				return renderLayer == 0;
			return (userData.GetLayerCount() == 0 && renderLayer == 0) || userData.HasLayer(renderLayer);
		}

		private void OnRenderLayersChanged()
		{
			// An EditorOnly object without an explicit value gets the EditorOnly layer. In every
			// other case the stored value, possibly null, is written.
			sceneNodeUserData.RenderLayers = EditorOnly && renderLayers == null ? "EditorOnly" : renderLayers;
			RenderLayerChanged?.Invoke(this, EventArgs.Empty);
		}

		event ValueChangedEventHandler<object> IVolatileObject.ReferenceChanged
		{
			add
			{
				referenceChanged += value;
			}
			remove
			{
				referenceChanged -= value;
			}
		}

		void IVolatileObject.OnReferenceChanged(object newReference)
		{
			referenceChanged?.Invoke(this, new ValueChangedEventArgs<object>(this, newReference));
		}

		public event EventHandler RenderLayerChanged;

		/// <summary>
		/// Indexer view over the owner's flags. It writes the field directly, so no Changed event
		/// is raised.
		/// </summary>
		public class GameObjectFlags
		{
			private GameObject gameObject;

			private GameObjectFlags(GameObject gameObject)
			{
				this.gameObject = gameObject;
			}

			public bool this[FlagsType flag]
			{
				get
				{
					return (gameObject.flags & flag) != 0;
				}
				set
				{
					if (this[flag] != value)
					{
						if (value)
							gameObject.flags |= flag;
						else
							gameObject.flags &= ~flag;
					}
				}
			}

			public FlagsType Value
			{
				get { return gameObject.flags; }
			}
		}

		[Flags]
		public enum FlagsType : byte
		{
			EditorOnly = 1,
			CanSave = 2,
			KeepOnLoad = 4,
			Pooled = 8,
			IsSceneRoot = 16,
			Pickable = 32,
			Unordered = 64,
		}

		[Flags]
		public enum StatusFlags : short
		{
			Enabled = 1,
			Locked = 2,
			Active = 4,
			Started = 8,
			PostStarted = 16,
			Created = 32,
			Destroyed = 64,
			SuspendCreate = 128,
			Rooted = 256,
		}

		#endregion

		/// <summary>
		/// Array-backed list that grows like List&lt;T&gt;, reports every insert and removal to its
		/// observer, and keeps each item's childIndex equal to its slot. That makes IndexOf and
		/// Contains constant time.
		/// </summary>
		class ObservableGameObjectList : ObservableGameObjectCollection, IList<GameObject>, IList
        {
			private static readonly GameObject[] _emptyArray = new GameObject[0];
			private const int _defaultCapacity = 4;
            private bool raiseChange;
            private Action changingEvent;
            private Action changedEvent;

			private int _size;
			private GameObject[] list;
            static IndexedGameObjectListItemArgs _forceInstance = default(IndexedGameObjectListItemArgs);

			public ObservableGameObjectList()
			{
                raiseChange = false;
				list = _emptyArray;
			}

			/// <summary>
			/// The constructor GameObject uses; the observer receives every add and remove.
			/// </summary>
			public ObservableGameObjectList(IGameObjectCollectionObserver observer) : base(observer)
			{
				raiseChange = false;
				list = _emptyArray;
			}

			public ObservableGameObjectList(int capacity)
			{
                raiseChange = false;
                if (capacity == 0)
                    list = _emptyArray;
                else
                    list = new GameObject[capacity];
			}

			/// <summary>
			/// An ICollection is copied in one block without per-item events. Any other sequence
			/// goes through Add, which does raise them.
			/// </summary>
			public ObservableGameObjectList(IEnumerable<GameObject> collection)
			{
                raiseChange = false;

				if (collection != null)
				{
					var c = collection as ICollection<GameObject>;
					if (c != null)
					{
						int count = c.Count;
                        if (count == 0)
	                        list = _emptyArray;
	                    else
                        {
	                    	list = new GameObject[count];
	                    	c.CopyTo(list, 0);
	                    	_size = count;
                        }
					}
					else
					{
						this.list = _emptyArray;
						using (IEnumerator<GameObject> en = collection.GetEnumerator())
						{
							while (en.MoveNext())
								this.Add(en.Current);
						}
					}
				}
				else
					list = _emptyArray;
			}

			/// <summary>
			/// Looks the item up by its own childIndex and accepts it only when that slot holds the
			/// item and lies in [startIndex, startIndex+count). Example: an item at slot 3 searched
			/// with start 1 and count 2, which covers slots 1 and 2, gives -1.
			/// </summary>
			private int CheckIndex(GameObject item, int startIndex, int count)
			{
				int ret = -1;
				if(item.ChildIndex != -1 && item.ChildIndex < _size && list[item.ChildIndex] == item &&
				   item.ChildIndex >= startIndex && item.ChildIndex < (startIndex + count))
				{
					ret = item.ChildIndex;
				}

				return ret;
			}

			public int IndexOf(GameObject item)
			{
				return CheckIndex(item, 0, _size);
			}

			public int IndexOf(GameObject item, int startIndex)
			{
				return CheckIndex(item, startIndex, _size - startIndex);
			}

			public int IndexOf(GameObject item, int startIndex, int count)
			{
				return CheckIndex(item, startIndex, count);
			}

			/// <summary>
			/// Uses the same cached-slot lookup as IndexOf.
			/// </summary>
			public int LastIndexOf(GameObject item)
			{
				return CheckIndex(item, 0, _size);
			}

			public int LastIndexOf(GameObject item, int startIndex)
			{
				// The searched range runs from 0 up to and including startIndex.
				return CheckIndex(item, 0, startIndex + 1);
			}

			public int LastIndexOf(GameObject item, int startIndex, int count)
			{
                return CheckIndex(item, startIndex - count + 1, count);
			}

			public int FindIndex(Predicate<GameObject> predicate)
			{
				// Predicate searches scan only the used part of the array.
				return Array.FindIndex(list, 0, _size, predicate);
			}

			public int FindIndex(int startIndex, Predicate<GameObject> predicate)
			{
				return Array.FindIndex(list, startIndex, _size - startIndex, predicate);
			}

			public int FindIndex(int startIndex, int count, Predicate<GameObject> predicate)
			{
				return Array.FindIndex(list, startIndex, count, predicate);
			}

			public int FindLastIndex(Predicate<GameObject> predicate)
			{
				// Searches backwards from the last used slot.
				return Array.FindLastIndex(list, _size - 1, _size, predicate);
			}

			public int FindLastIndex(int startIndex, Predicate<GameObject> predicate)
			{
				return Array.FindLastIndex(list, startIndex, startIndex + 1, predicate);
			}

			public int FindLastIndex(int startIndex, int count, Predicate<GameObject> predicate)
			{
				return Array.FindLastIndex(list, startIndex, count, predicate);
			}

			public void Insert(int index, GameObject item)
			{
                // Changing is raised only for a true insert inside the list; an insert at index
                // _size raises only Changed. Elements shift right with one Array.Copy, and
                // OnItemAdded renumbers every childIndex from the insertion point.
                if (index < _size)
                    OnChanging();
                OnBeforeItemAdded(item, index);
				if (_size == list.Length)
				{
					EnsureCapacity(_size + 1);
				}
				if (index < _size)
            	{
					Array.Copy(list, index, list, index + 1, _size - index);
				}
				list[index] = item;
				_size++;
                OnItemAdded(item, index);
				OnChanged();
			}

			public void RemoveAt(int index)
			{
                // An empty list ignores the call. After the shift, the last slot is cleared so the
                // array no longer refers to the moved item.
                if (_size == 0)
                    return;
                var item = list[index];
                OnChanging();

                OnBeforeItemRemoved(item, index);
				_size--;
				if (index < _size)
				{
					Array.Copy(list, index + 1, list, index, _size - index);
				}
				list[_size] = null;

                OnItemRemoved(item, index);
				OnChanged();
			}

            void SetValueAtIndex(GameObject item, int index)
            {
                // Replacing an element sets the old item's childIndex to -1 and the new item's to
                // the slot. No add or remove events are raised.
                if (list[index] != null)
                    list[index].childIndex = -1;
                list[index] = item;
                if (list[index] != null)
                    list[index].childIndex = index;
            }

			public GameObject this[int index]
			{
				get
                {
					return list[index];
				}
				set
                {
					// Writes at or past the count are ignored.
					if (index < _size)
                    {
						SetValueAtIndex(value, index);
					}
				}
			}

			public void Add(GameObject item)
			{
                // Always raises Changing and Changed around the append.
                OnChanging();
                AddItem(item);
                OnChanged();
			}

            public void Clear()
            {
                // Items are removed one at a time from a copy, so each removal fires its own
                // events and renumbering.
                if (_size > 0)
                {
                    OnChanging();
                    foreach (var item in list.Take(_size).ToArray())
                        RemoveItem(item);
                    OnChanged();
                }
            }

            public bool Contains(GameObject item)
            {
                return IndexOf(item) >= 0;
            }

            public void CopyTo(GameObject[] array, int arrayIndex)
            {
                Array.Copy(list, 0, array, arrayIndex, _size);
            }

            public int Count
            {
                get { return _size; }
            }

            public bool Remove(GameObject item)
            {
                // The membership test runs only while change subscribers are attached. Otherwise
                // the method returns true, and RemoveItem does nothing for an item that is not
                // present.
                if (raiseChange && !Contains(item))
                    return false;
                OnChanging();
                RemoveItem(item);
                OnChanged();
                return true;
            }

            IEnumerator<GameObject> IEnumerable<GameObject>.GetEnumerator()
            {
                return new ObservableGameObjectEnumerator(this);
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return new ObservableGameObjectEnumerator(this);
            }

            /// <summary>
            /// Reads by index against the live count at each step, with no version check.
            /// </summary>
            struct ObservableGameObjectEnumerator : IEnumerator<GameObject>
            {
                public int index;
                ObservableGameObjectList list;

                public ObservableGameObjectEnumerator(ObservableGameObjectList list)
                {
                    index = -1;
                    this.list = list;
                }

                public GameObject Current
                {
                    get
                    {
                        return list[index];
                    }
                }

                public void Dispose()
                {
                }

                object IEnumerator.Current
                {
                    get { return list[index]; }
                }

                public bool MoveNext()
                {
                    ++index;
                    return index < list.Count;
                }

                public void Reset()
                {
                    index = -1;
                }
            }

            bool RemoveItem(GameObject item)
            {
                // Removal is found through the cached slot, so an item not at its recorded
                // position is treated as absent.
                int idx = CheckIndex(item, 0, _size);
                if (idx != -1)
                {
                    RemoveAt(idx);
                    return true;
                }
                return false;
            }

            bool AddItem(GameObject item)
            {
                // Appends without Changing or Changed. OnItemAdded gives the new item its slot as
                // childIndex.
                OnBeforeItemAdded(item, _size);
                if (_size == list.Length)
                {
                    EnsureCapacity(_size + 1);
                }
                list[_size++] = item;
                OnItemAdded(item, _size - 1);

                return true;
            }

            #region Events
            protected override void OnItemAdded(GameObject item, int index)
            {
                // Renumbers from the change point to the end before notifying, so observers see
                // correct positions. Example: inserting X at 1 in [A,B,C] gives [A,X,B,C], and
                // slots 1, 2 and 3 are rewritten.
                for (int i = index; i < _size; i++)
                    if (list[i] != null)
                        list[i].childIndex = i;
                base.OnItemAdded(item, index);
                ItemAdded?.Invoke(new IndexedGameObjectListItemArgs() { Item = item, Index = index });
            }

            protected override void OnItemRemoved(GameObject item, int index)
            {
                // After a removal, the items that moved left take their new slots.
                for (int i = index; i < _size; i++)
                    if (list[i] != null)
                        list[i].childIndex = i;
                base.OnItemRemoved(item, index);
                ItemRemoved?.Invoke(new IndexedGameObjectListItemArgs() { Item = item, Index = index });
            }

            protected override void OnBeforeItemAdded(GameObject item, int index)
            {
                base.OnBeforeItemAdded(item, index);
                BeforeItemAdded?.Invoke(new IndexedGameObjectListItemArgs() { Item = item, Index = index });
            }

            protected override void OnBeforeItemRemoved(GameObject item, int index)
            {
                base.OnBeforeItemRemoved(item, index);
                BeforeItemRemoved?.Invoke(new IndexedGameObjectListItemArgs() { Item = item, Index = index });
            }

            protected virtual void OnChanging()
            {
                // raiseChange is true while any Changing or Changed handler is attached.
                if (raiseChange && changingEvent != null)
                    changingEvent();
            }

            protected virtual void OnChanged()
            {
                if (raiseChange && changedEvent != null)
                    changedEvent();
            }

            #region IGameObjectList Implementation

            public event IndexedGameObjectListItemDelegate ItemAdded;
            public event IndexedGameObjectListItemDelegate ItemRemoved;
            public event IndexedGameObjectListItemDelegate BeforeItemAdded;
            public event IndexedGameObjectListItemDelegate BeforeItemRemoved;

            public event System.Action Changing
            {
                // Adding a handler sets raiseChange; removing one recomputes it from both
                // delegates.
                add
                {
                    changingEvent += value;
                    raiseChange = true;
                }
                remove
                {
                    changingEvent -= value;
                    raiseChange = (changingEvent != null || changedEvent != null);
                }
            }

            public event System.Action Changed
            {
                add
                {
                    changedEvent += value;
                    raiseChange = true;
                }
                remove
                {
                    changedEvent -= value;
                    raiseChange = (changingEvent != null || changedEvent != null);
                }
            }

            #endregion
            #endregion

            #region Interface Implementations

            #region IList<GameObject> Members
            bool ICollection<GameObject>.IsReadOnly { get { return false; } }
            #endregion

            bool IList.IsReadOnly { get { return ((IList)list).IsReadOnly; } }
            bool IList.IsFixedSize { get { return ((IList)list).IsFixedSize; } }
            object ICollection.SyncRoot { get { return ((ICollection)list).SyncRoot; } }
            bool ICollection.IsSynchronized { get { return ((ICollection)list).IsSynchronized; } }
            object IList.this[int index]
            {
                get
                {
                    return list[index];
                }
                set
                {
                    if (index < _size)
                        SetValueAtIndex(value as GameObject, index);
                }
            }

            int IList.Add(object value)
            {
                // Appends through AddItem, so no Changing or Changed is raised, and returns the
                // new last slot.
                AddItem(value as GameObject);
                return _size - 1;
            }

            bool IList.Contains(object value)
            {
                return Contains(value as GameObject);
            }

            int IList.IndexOf(object value)
            {
                return IndexOf(value as GameObject);
            }

            void IList.Insert(int index, object value)
            {
                Insert(index, value as GameObject);
            }

            void IList.Remove(object value)
            {
                Remove(value as GameObject);
            }

            void ICollection.CopyTo(Array array, int index)
            {
                CopyTo(array as GameObject[], index);
            }
            #endregion

            private void EnsureCapacity(int min)
			{
				// Starts at 4 and doubles, but never goes below the requested minimum. Example: 4,
				// then 8, then 16 as items are appended.
				if (list.Length < min)
				{
					var newCapacity = (list.Length == 0) ? _defaultCapacity : (list.Length * 2);
					if (newCapacity < min)
                    {
						newCapacity = min;
					}
					Capacity = newCapacity;
				}
			}

			private int Capacity
			{
				get
				{
					return list.Length;
				}
				set
                {
					// Copies the live elements into a fresh array of the new size. A size of zero
					// reuses the shared empty array.
					if (value != list.Length)
                    {
						if (value > 0)
                        {
							GameObject[] objArray = new GameObject[value];
							if (_size > 0)
                            {
								Array.Copy(list, 0, objArray, 0, _size);
							}
							list = objArray;
						}
						else
                        {
							list = _emptyArray;
						}
					}
				}
			}
        }
		#region SceneComparer
		/// <summary>
		/// Compares components in a GameObject based on the order they appear in the components list
		/// </summary>
		public class ComponentSceneOrderComparer : IComparer<Component>
		{
			private GameObjectSceneOrderComparer gameObjectComparer;

			public ComponentSceneOrderComparer()
			{
				gameObjectComparer = new GameObjectSceneOrderComparer();
			}

			public int Compare(Component x, Component y)
			{
				if (x == y)
					return 0;
				// Orders first by the owning objects' scene positions, then by the components'
				// slots when they share an object.
				int result = gameObjectComparer.Compare(x.GameObject, y.GameObject);
				if (result == 0)
					result = x.cachedIndex - y.cachedIndex;
				return result;
			}
		}

		/// <summary>
		/// Compares game objects based on the order they appear in the game object tree, using the order of siblings
		/// in the hierarchy to determine precedence.
		/// </summary>
		public class GameObjectSceneOrderComparer : IComparer<GameObject>
		{
			/// <summary>
			/// Per-instance scratch buffers reused by every Compare call, so Compare is not
			/// reentrant on one instance.
			/// </summary>
			int indicesCount1, indicesCount2;
			int[] indices1, indices2;

			public GameObjectSceneOrderComparer()
			{
				// The buffers hold MaxDepth entries, and an ancestor chain longer than that throws
				// IndexOutOfRangeException during Compare.
				indices1 = new int[MaxDepth];
				indices2 = new int[MaxDepth];
			}

			public int Compare(GameObject x, GameObject y)
			{
				// Records each object's sibling indexes from the object up to its top, then
				// compares them from the top down, and the first level that differs decides.
				// Example: paths (root,0,2,1) and (root,0,3) differ at the third level, 2-3 < 0,
				// so x sorts first. When one path runs out first, that object is the ancestor and
				// sorts earlier.
				if (x == y)
					return 0;
				indicesCount1 = 0;
				for (var obj = x; obj != null; obj = obj.parent)
				{
					indices1[indicesCount1] = obj.cachedIndex;
					indicesCount1++;
				}
				indicesCount2 = 0;
				for (var obj = y; obj != null; obj = obj.parent)
				{
					indices2[indicesCount2] = obj.cachedIndex;
					indicesCount2++;
				}
				var i1 = indicesCount1 - 1;
				var i2 = indicesCount2 - 1;
				for (; i1 >= 0 && i2 >= 0; i1--, i2--)
				{
					var result = indices1[i1] - indices2[i2];
					if (result != 0)
						return result;
				}
				// One of them is an ancestor of the other
				if (i1 == -1)
					return -1; // x is an ancestor of y, so it should be rendered first
				if (i2 == -1)
					return 1; // y is an ancestor of x
				throw new AssertException("This case should be covered by trivial.");
			}
		}
		#endregion

		#region Events
		/// <summary>
		/// Depth limit for the scene-order comparer's index buffers.
		/// </summary>
		const int MaxDepth = 128;

		public delegate void CreateChildFunction(IntPtr bindToSceneNode);
		public delegate void CreateComponentFunction(string typeName, IntPtr bindToSceneNode);

		/// <summary>
		/// If this method returns true, the engine should not call CreateChildFunction for this child
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public delegate bool ChildIsAlreadyCreatedFunction(IntPtr sceneNode);
		#endregion

		#region Events
		public void AddHandler<T>(RoutedEvent<T> routedEvent, RoutedEventHandler<T> handler) where T : RoutedEventArgs
        {
			// Routed events are delegated to RoutedEvents with this object as the node. Routing
			// continues to Parent, or to the World for a top-level object.
			RoutedEvents.AddHandler(this, routedEvent, handler);
        }

		public void RemoveHandler<T>(RoutedEvent<T> routedEvent, RoutedEventHandler<T> handler) where T : RoutedEventArgs
        {
			RoutedEvents.RemoveHandler(this, routedEvent, handler);
		}

        public void RaiseEvent<T>(RoutedEvent<T> routedEvent, T args) where T : RoutedEventArgs
        {
			RoutedEvents.RaiseEvent(this, routedEvent, args);
        }

		private event EventHandler<ComponentListItemArgs> anyChildComponentAdded;

		/// <summary>
		/// Notifies that a component was added to any child of this GameObject, with an index relative to this GameObject
		/// </summary>
		public event EventHandler<ComponentListItemArgs> AnyChildComponentAdded
		{
			add
			{
				// The handler is stored here and also subscribed on each direct child, whose
				// accessor does the same for its children, so the whole subtree reports to it.
				// Removal unsubscribes the children first.
				if (value != null)
				{
					anyChildComponentAdded += value;
					Children.ForEach(x => x.AnyChildComponentAdded += value);
				}
			}
			remove
			{
				if (value != null)
				{
					Children.ForEach(x => x.AnyChildComponentAdded -= value);
					anyChildComponentAdded -= value;
				}
			}
		}

		private event EventHandler<ComponentListItemArgs> anyChildComponentRemoved;

		/// <summary>
		/// Notifies that a component was removed from any child of this GameObject, with an index relative to this GameObject
		/// </summary>
		public event EventHandler<ComponentListItemArgs> AnyChildComponentRemoved
		{
			add
			{
				// Same recursive subscription as AnyChildComponentAdded.
				if (value != null)
				{
					anyChildComponentRemoved += value;
					Children.ForEach(x => x.AnyChildComponentRemoved += value);
				}
			}
			remove
			{
				if (value != null)
				{
					Children.ForEach(x => x.AnyChildComponentRemoved -= value);
					anyChildComponentRemoved -= value;
				}
			}
		}

		private event EventHandler<GameObjectListItemArgs> anyChildGameObjectAdded;

		/// <summary>
		/// Notifies when any child or subchild of this GameObject has been added
		/// </summary>
		public event EventHandler<GameObjectListItemArgs> AnyChildGameObjectAdded
		{
			add
			{
				// Same recursive subscription, for child objects added anywhere below.
				if (value != null)
				{
					anyChildGameObjectAdded += value;
					Children.ForEach(x => x.AnyChildGameObjectAdded += value);
				}
			}
			remove
			{
				if (value != null)
				{
					Children.ForEach(x => x.AnyChildGameObjectAdded -= value);
					anyChildGameObjectAdded -= value;
				}
			}
		}

		private event EventHandler<GameObjectListItemArgs> anyChildGameObjectRemoved;

		/// <summary>
		/// Notifies when any child or subchild of this GameObject has been removed
		/// </summary>
		public event EventHandler<GameObjectListItemArgs> AnyChildGameObjectRemoved
		{
			add
			{
				// Same recursive subscription, for child objects removed anywhere below.
				if (value != null)
				{
					anyChildGameObjectRemoved += value;
					Children.ForEach(x => x.AnyChildGameObjectRemoved += value);
				}
			}
			remove
			{
				if (value != null)
				{
					Children.ForEach(x => x.AnyChildGameObjectRemoved -= value);
					anyChildGameObjectRemoved -= value;
				}
			}
		}

		protected void OnAnyChildComponentAdded(ComponentListItemArgs args)
		{
			if (anyChildComponentAdded != null)
				anyChildComponentAdded(this, args);
		}

		protected void OnAnyChildComponentRemoved(ComponentListItemArgs args)
		{
			if (anyChildComponentRemoved != null)
				anyChildComponentRemoved(this, args);
		}

		protected void OnAnyChildGameObjectAdded(GameObjectListItemArgs args)
		{
			if (anyChildGameObjectAdded != null)
				anyChildGameObjectAdded(this, args);
		}

		protected void OnAnyChildGameObjectRemoved(GameObjectListItemArgs args)
		{
			if (anyChildGameObjectRemoved != null)
				anyChildGameObjectRemoved(this, args);
		}
		#endregion
		#region Events raising

		protected void OnComponentAdded(Component component, int index)
		{
            // Raised last in the component observer's add handling, after world and recursive
            // notifications.
            if(ComponentAdded != null)
            ComponentAdded(this, new ComponentListItemArgs() { GameObject = this, Component = component, Index = index });
		}

		protected void OnComponentRemoved(Component component, int index)
		{
                if (ComponentRemoved != null)
            ComponentRemoved(this, new ComponentListItemArgs() { GameObject = this, Component = component, Index = index });
		}
	
		/// <summary>
		/// Notifies that a component was added to this GameObject
		/// </summary>
		public event EventHandler<ComponentListItemArgs> ComponentAdded;

		/// <summary>
		/// Notifies that a component was removed from this GameObject
		/// </summary>
		public event EventHandler<ComponentListItemArgs> ComponentRemoved;

		#endregion
		#region Event handling

		void IGameObjectCollectionObserver.OnItemAdded(ObservableGameObjectCollection sender, GameObject item,
			int index)
		{
			// Called by the children list after an insert. It renumbers cachedIndex from the
			// insertion point. If this object is rooted, it then raises object and component added
			// events for the whole new subtree in pre-order.
			for (int i = children.Count, j = index; j < i; j++)
				children[j].cachedIndex = j;
			if (GetStatus(StatusFlags.Rooted))
			{
				item.RaiseAllChildrenEvents(local_OnAnyObjectAdded, world.OnAnyComponentAdded, false);
			}
			if (anyChildComponentAdded != null || anyChildComponentRemoved != null ||
				anyChildGameObjectAdded != null || anyChildGameObjectRemoved != null)
			{
				if (anyChildComponentAdded != null)
					anyChildComponentAdded.GetInvocationList().ForEach(x => item.AnyChildComponentAdded += (EventHandler<ComponentListItemArgs>) x);
				if (anyChildComponentRemoved != null)
					anyChildComponentRemoved.GetInvocationList().ForEach(x => item.AnyChildComponentRemoved += (EventHandler<ComponentListItemArgs>) x);
				if (anyChildGameObjectAdded != null)
					anyChildGameObjectAdded.GetInvocationList().ForEach(x => item.AnyChildGameObjectAdded += (EventHandler<GameObjectListItemArgs>) x);
				if (anyChildGameObjectRemoved != null)
					anyChildGameObjectRemoved.GetInvocationList().ForEach(x => item.AnyChildGameObjectRemoved += (EventHandler<GameObjectListItemArgs>) x);
			}
			if (anyChildComponentAdded != null)
			{
				// Components that already exist in the new subtree are announced to
				// AnyChildComponentAdded with their own slot indexes.
				item.AllComponents.ForEach(x =>
					OnAnyChildComponentAdded(new ComponentListItemArgs()
					{
						Component = x,
						GameObject = x.GameObject,
						Index = x.cachedIndex
					}));
			}
		}

		void IGameObjectCollectionObserver.OnItemRemoved(ObservableGameObjectCollection sender, GameObject item,
			int index)
		{
			// Renumbers the siblings after the removed slot. If this object is rooted, it raises
			// removal events in reverse pre-order, with components before their object and
			// children before parents. It then unsubscribes the recursive handlers from the
			// removed subtree.
			for (int i = children.Count, j = index; j < i; j++)
				children[j].cachedIndex = j;
			if (GetStatus(StatusFlags.Rooted))
			{
				item.RaiseAllChildrenEvents(local_OnAnyObjectRemoved, world.OnAnyComponentRemoved, true);
			}
			if (anyChildComponentAdded != null || anyChildComponentRemoved != null ||
				anyChildGameObjectAdded != null || anyChildGameObjectRemoved != null)
			{
				if (anyChildComponentAdded != null)
					anyChildComponentAdded.GetInvocationList().ForEach(x => item.AnyChildComponentAdded -= (EventHandler<ComponentListItemArgs>) x);
				if (anyChildComponentRemoved != null)
					anyChildComponentRemoved.GetInvocationList().ForEach(x => item.AnyChildComponentRemoved -= (EventHandler<ComponentListItemArgs>) x);
				if (anyChildGameObjectAdded != null)
					anyChildGameObjectAdded.GetInvocationList().ForEach(x => item.AnyChildGameObjectAdded -= (EventHandler<GameObjectListItemArgs>) x);
				if (anyChildGameObjectRemoved != null)
					anyChildGameObjectRemoved.GetInvocationList().ForEach(x => item.AnyChildGameObjectRemoved -= (EventHandler<GameObjectListItemArgs>) x);
			}
		}

		void IGameObjectCollectionObserver.OnBeforeItemAdded(ObservableGameObjectCollection sender, GameObject item, int index)
		{
		}

		void IGameObjectCollectionObserver.OnBeforeItemRemoved(ObservableGameObjectCollection sender, GameObject item,
			int index)
		{
            // Before the list changes, the world is told about every component in the subtree,
            // from last to first.
            if (GetStatus(StatusFlags.Rooted))
            {
                item.RaiseAllChildrenEvents(null, world.OnBeforeAnyComponentRemoved, true);
            }
		}

		void IComponentCollectionObserver.OnItemAdded(ObservableComponentCollection sender, Component item, int index)
		{
			// Renumbers components from the insertion point, then notifies the world when rooted,
			// then the recursive subscribers, then this object's own ComponentAdded.
			for (int i = components.Count, j = index; j < i; j++)
				components[j].cachedIndex = j;
			if (GetStatus(StatusFlags.Rooted))
			{
				var args = new ComponentListItemArgs() {Component = item, GameObject = this, Index = index};
				world.OnAnyComponentAdded(args);
			}
			if (anyChildComponentAdded != null)
				OnAnyChildComponentAdded(new ComponentListItemArgs()
				{
					Component = item,
					GameObject = this,
					Index = index
				});
			OnComponentAdded(item, index);
		}

		void IComponentCollectionObserver.OnItemRemoved(ObservableComponentCollection sender, Component item,
			int index)
		{
			// Mirror of the add handler for removals, in the same order.
			for (int i = components.Count, j = index; j < i; j++)
				components[j].cachedIndex = j;
			if (GetStatus(StatusFlags.Rooted))
			{
				var args = new ComponentListItemArgs() {Component = item, GameObject = this, Index = index};
				world.OnAnyComponentRemoved(args);
			}
			if (anyChildComponentRemoved != null)
				OnAnyChildComponentRemoved(new ComponentListItemArgs()
				{
					Component = item,
					GameObject = this,
					Index = index
				});
			OnComponentRemoved(item, index);
		}

		void IComponentCollectionObserver.OnBeforeItemAdded(ObservableComponentCollection sender, Component item, int index)
		{
		}

		void IComponentCollectionObserver.OnBeforeItemRemoved(ObservableComponentCollection sender, Component item, int index)
		{
			// The world is warned while the component is still in the list.
			if (GetStatus(StatusFlags.Rooted))
			{
				var args = new ComponentListItemArgs {Component = item, GameObject = this, Index = index};
				world.OnBeforeAnyComponentRemoved(args);
			}
		}

		internal void local_OnAnyObjectAdded(GameObjectListItemArgs e)
		{
			// Rooted is set first, so handlers already see the object as part of the scene.
			e.GameObject.SetStatus(StatusFlags.Rooted, true);
            if (anyChildGameObjectAdded != null)
				OnAnyChildGameObjectAdded(e);
			e.GameObject.World.OnAnyObjectAdded(e);
		}

		internal void local_OnAnyObjectRemoved(GameObjectListItemArgs e)
		{
			// The world hears of the removal while the object is still rooted; Rooted is cleared
			// afterwards.
			e.GameObject.World.OnAnyObjectRemoved(e);
			e.GameObject.SetStatus(StatusFlags.Rooted, false);
			if (anyChildGameObjectRemoved != null)
				OnAnyChildGameObjectRemoved(e);
		}

		public void RaiseAllChildrenEvents(ChildItemDelegate gameObjectHandler, ComponentItemDelegate componentHandler, bool reversed)
		{
            // Forward mode raises each object before its components, parents first. Reversed mode
            // starts with the deepest objects and, for each one, raises its components from last
            // to first and then the object, so tear-down listeners see children before parents.
            if (gameObjectHandler == null && componentHandler == null)
                return;
            
			if (reversed == false)
			{
				foreach (var child in AllChildren)
				{
					if (gameObjectHandler != null)
						gameObjectHandler(new GameObjectListItemArgs() {GameObject = child, Parent = child.parent, Index = child.cachedIndex});
					int count = child.components.Count;
					for (int i = 0; i < count; ++i)
					{
                        if (componentHandler != null)
						    componentHandler(new ComponentListItemArgs() {Component = child.components[i], GameObject = child, Index = i});
					}
				}
			}
			else
			{
				foreach (var child in GetAllChildren(reversed: true))
				{
					for (int i = child.components.Count - 1; i >= 0; --i)
                    {
                        if (componentHandler != null)
						    componentHandler(new ComponentListItemArgs() {Component = child.components[i], GameObject = child, Index = i});
					}
					if (gameObjectHandler != null)
						gameObjectHandler(new GameObjectListItemArgs() {GameObject = child, Parent = child.parent, Index = child.cachedIndex});
				}
			}
		}
		#endregion

		/// <summary>
		/// Notifies when this game object has been modified.
		/// </summary>
		public event EventHandler Changed;

		/// <summary>
		/// A top-level object routes to its World.
		/// </summary>
		IRoutedEventNode IRoutedEventNode.Parent => Parent ?? (IRoutedEventNode)World;

		IRoutedEventNodeHandlers IRoutedEventNode.GetRoutedEventNodeHandlers(bool create)
		{
			// Handler storage is created lazily and only when create is true; otherwise null can
			// be returned.
			if (handlers == null && create)
				handlers = new RoutedEventNodeHandlers();

			return handlers;
		}

		RoutedEventNodeHandlers handlers;
	}
}
