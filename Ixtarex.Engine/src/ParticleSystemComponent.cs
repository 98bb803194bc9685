/*
 * Exposes a native particle system to managed code as a scene-node component. Nearly every
 * property and method forwards to a Cdecl export of the nativeengine library, passing the native
 * handle Self. Materials are read from native once and cached in a list. OverrideMaterial writes
 * the chosen slot both to native and to that cache, then raises OnMaterialsChanged. OnCreate warms
 * the native system up after base creation, and the frame hooks forward to native. The IFastAccess
 * members map numeric tokens to this class's fields and properties, and a level number picks which
 * class in the hierarchy answers.
 */
#pragma warning disable 1591
namespace Ixtarex.Engine
{
    using Ixtarex.Aspects;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    [KeepInHeadlessMode(false)]
    [Component("Graphics/Particles/ParticleSystem", true)]
    [RequiredSystem(typeof(LightManagerComponent))]
    public class ParticleSystemComponent : SceneNodeComponent, IMaterialProvider, IBounded, IFastAccess
    {
        /// <summary>
        /// Cache behind Materials; stays null until the first read of Materials, and SetFastValue
        /// token 1 can replace it wholesale.
        /// </summary>
        private List<Material> materials;
        /// <summary>
        /// Built lazily by GetFastAccessToken; maps each member key of this class to its token, 1
        /// through 11.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;
        #region PInvoke
        #region P_Invoke
        /// <summary>
        /// Returns the pointer to a new native object, which ConstructNative hands to InitSelf.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr ParticleSystemComponent_Construct();



        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern float ParticleSystemComponent_GetBirthRate(IntPtr self);
        
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ParticleSystemComponent_SetBirthRate(IntPtr self, float value);

        /// <summary>
        /// The bool is marshalled as a single byte (U1) instead of the default four-byte Win32
        /// BOOL, so both sides agree on its size; the setter and HasParticlesAlive use the same
        /// marshalling.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool ParticleSystemComponent_GetBirthEnabled(IntPtr self);
        
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ParticleSystemComponent_SetBirthEnabled(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool value);

        /// <summary>
        /// The maximum is unsigned here, while the live count on the next import is a signed int.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint ParticleSystemComponent_GetMaximumParticles(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int ParticleSystemComponent_GetParticlesCount(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ParticleSystemComponent_SetMaximumParticles(IntPtr self, uint value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern float ParticleSystemComponent_GetLifetime(IntPtr self);
        
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ParticleSystemComponent_SetLifetime(IntPtr self, float value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern float ParticleSystemComponent_GetTimeScale(IntPtr self);
        
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ParticleSystemComponent_SetTimeScale(IntPtr self, float value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern ParticleAnimationSchedule ParticleSystemComponent_GetAnimationSchedule(IntPtr self);
        
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ParticleSystemComponent_SetAnimationSchedule(IntPtr self,  ParticleAnimationSchedule value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool ParticleSystemComponent_GetHasParticlesAlive(IntPtr self);

        /// <summary>
        /// The _private imports below are reached only through the protected wrappers of the same
        /// name further down.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int ParticleSystemComponent_GetMaterialCount_private(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr ParticleSystemComponent_GetMaterial_private(IntPtr self, int bufferIndex);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ParticleSystemComponent_SetMaterial_private(IntPtr self, int bufferIndex, System.IntPtr handle);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ParticleSystemComponent_Warmup_private(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ParticleSystemComponent_OnPostUpdate_private(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ParticleSystemComponent_OnBeforeRender_private(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ParticleSystemComponent_Update_private(IntPtr self, float dt);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ParticleSystemComponent_Reset_private(IntPtr self);

        #endregion
        #endregion
        /// <summary>
        /// Only hands the scene node pointer to the base; the native particle object itself is
        /// created in ConstructNative.
        /// </summary>
        public ParticleSystemComponent(IntPtr sceneNode) : base(sceneNode)
        {
        }
        /// <summary>
        /// Deferred iterator: nothing is queried until enumeration starts, and then the count is
        /// read once and slots 0..count-1 are fetched in native buffer order, each handle wrapped
        /// by Material.FromHandle.
        /// </summary>
        private IEnumerable<Material> GetMaterials()
        {
            var count = GetMaterialCount_private();
			for (var i = 0; i < count; i++)
            {
                var handle = GetMaterial_private(i);
                yield return Material.FromHandle(handle, false);
            }
		}

        /// <summary>
        /// List of materials used to render the billboard set.
        /// </summary>
        public IEnumerable<Material> Materials
        {
            get
            {
                // Filled on the first read only, so material changes made on the native side
                // afterwards, other than through OverrideMaterial, do not show up here.
                if (materials == null)
                {
                    materials = GetMaterials().ToList();
                }

                return materials;
            }
        }
        public event System.EventHandler OnMaterialsChanged;
        /// <summary>
        /// Replaces only the first slot whose Name matches name ordinally, or slot 0 when name is
        /// null or empty; with no match nothing is written and no event fires. Example: materials
        /// "A","B" with name "B" gives index 1.
        /// </summary>
        public void OverrideMaterial(string name, Material material, bool keepOriginalParameters)
        {
            var index = 0;
            foreach (var mat in Materials)
            {
                if (string.IsNullOrEmpty(name) || (string.CompareOrdinal(mat.Name, name) == 0))
                {
                    if (keepOriginalParameters)
                    {
                        // Copies the old slot's material into the caller's material before it is
                        // bound, so the caller's object itself is changed.
                        material.CopyFrom(mat);
                    }
                    // index is the native buffer index, because Materials lists slots in the same
                    // order GetMaterials read them.
                    SetMaterial_private(index, material.Handle);

					// Puts a new wrapper for the same handle into the cache, so Materials reflects
					// the override without another native query.
					if (materials != null)
						materials[index] = Material.FromHandle(material.Handle, false);

					if (OnMaterialsChanged != null)
						OnMaterialsChanged(this, System.EventArgs.Empty);
					// Leaving here also ends the foreach before the list enumerator sees that the
					// list was written to, which would otherwise throw on the next step.
					return;
                }
                ++index;
            }
        }

		public void Update(float dt)
        {
            Update_private(dt);
        }

        public void Restart()
        {
            Reset_private();
        } 

		/// <summary>
		/// Base creation runs first, so the native warm-up happens on an initialised component.
		/// </summary>
		protected override void OnCreate()
        {
            base.OnCreate();
            Warmup_private();
        }

		public override void OnPostUpdate()
        {
            OnPostUpdate_private();
        }

        /// <summary>
        /// Skips the native call once the component is destroyed, so no native work runs after
        /// destruction.
        /// </summary>
        public override void OnBeforeRender(RenderInfo renderInfo)
        {
            if (!Destroyed)
                OnBeforeRender_private();
        }
		protected override void ConstructNative()
        {
            // Creates the native particle object and binds it as Self, with true passed to
            // InitSelf.
            InitSelf(ParticleSystemComponent_Construct(), true);
        }
        protected int GetMaterialCount_private()
        {
            return ParticleSystemComponent_GetMaterialCount_private(Self);
        }

        protected System.IntPtr GetMaterial_private(int bufferIndex)
        {
            return ParticleSystemComponent_GetMaterial_private(Self, bufferIndex);
        }

        protected void SetMaterial_private(int bufferIndex, System.IntPtr handle)
        {
            ParticleSystemComponent_SetMaterial_private(Self, bufferIndex, handle);
        }

        protected void Warmup_private()
        {
            ParticleSystemComponent_Warmup_private(Self);
        }

        protected void OnPostUpdate_private()
        {
            ParticleSystemComponent_OnPostUpdate_private(Self);
        }

        protected void OnBeforeRender_private()
        {
            ParticleSystemComponent_OnBeforeRender_private(Self);
        }

        protected void Update_private(float dt)
        {
            ParticleSystemComponent_Update_private(Self, dt);
        }

        protected void Reset_private()
        {
            ParticleSystemComponent_Reset_private(Self);
        }

        /// <summary>
        /// Birth rate calculated in particles/second.
        /// </summary>
        public float BirthRate
        {
            get
            {
                return ParticleSystemComponent_GetBirthRate(Self);
            }
            set
            {
                ParticleSystemComponent_SetBirthRate(Self, value);
            }
        }

        /// <summary>
        /// Control particle system emission. if enabled particles birth rate is maintained within MaximumParticles limit.
        /// </summary>
        public bool BirthEnabled
        {
            get
            {
                return ParticleSystemComponent_GetBirthEnabled(Self);
            }
            set
            {
                ParticleSystemComponent_SetBirthEnabled(Self, value);
            }
        }

        /// <summary>
        /// Maximum number of particles system will simulate.
        /// </summary>
        public uint MaximumParticles
        {
            get
            {
                return ParticleSystemComponent_GetMaximumParticles(Self);
            }
            set
            {
                ParticleSystemComponent_SetMaximumParticles(Self, value);
            }
        }

        /// <summary>
        /// Queries particle system number of simulated particles. If the system is bound
        /// to an invisible scene node, this query will return zero. 
        /// </summary>
        [Browsable(true)]
        public int ParticlesCount
        {
            get
            {
                return ParticleSystemComponent_GetParticlesCount(Self);
            }
        }


        /// <summary>
        /// Lifetime of each emitted particle in seconds.
        /// </summary>
        public float Lifetime
        {
            get
            {
                return ParticleSystemComponent_GetLifetime(Self);
            }
            set
            {
                ParticleSystemComponent_SetLifetime(Self, value);
            }
        }
 
        /// <summary>
        /// Time scaling rate affecting birth rate and particle's parameters modulation rate.
        /// </summary>
        public float TimeScale
        {
            get
            {
                return ParticleSystemComponent_GetTimeScale(Self);
            }
            set
            {
                ParticleSystemComponent_SetTimeScale(Self, value);
            }
        }

        /// <summary>
        /// Texture animation mode.
        /// </summary>
        public ParticleAnimationSchedule AnimationSchedule
        {
            get
            {
                return ParticleSystemComponent_GetAnimationSchedule(Self);
            }
            set
            {
                ParticleSystemComponent_SetAnimationSchedule(Self, value);
            }
        }
        /// <summary>
        /// Returns true if there are visible particles alive with finite GetLifetime.
        /// Looped system always returns true.
        /// </summary>
        public bool HasParticlesAlive
        {
            get
            {
                return ParticleSystemComponent_GetHasParticlesAlive(Self);
            }
        }
        /// <summary>
        /// Level 0 handles this class; a higher level is passed to the base with one level removed.
        /// Tokens 3, 7 and 11 belong to read-only properties, so writes to them are ignored. Token
        /// 1 replaces the cache directly, without any native call, and the others go through
        /// property setters to native. Unknown tokens throw FastAccessException. Each cast needs
        /// the exact boxed type, such as a float for BirthRate.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level == 0)
            {
                switch (token)
                {
                    case 3: break;
                    case 7: break;
                    case 11: break;
                    case 1: materials = (List<Material>)value; break;
                    case 2: OnMaterialsChanged = (System.EventHandler)value; break;
                    case 4: BirthRate = (System.Single)value; break;
                    case 5: BirthEnabled = (System.Boolean)value; break;
                    case 6: MaximumParticles = (System.UInt32)value; break;
                    case 8: Lifetime = (System.Single)value; break;
                    case 9: TimeScale = (System.Single)value; break;
                    case 10: AnimationSchedule = (ParticleAnimationSchedule)value; break;
                    default: throw new FastAccessException(token);
                }
            }
            else { base.SetFastValue(token, level - 1, value); }
        }

        /// <summary>
        /// Same level scheme as SetFastValue. Token 1 returns the raw cache, which may still be
        /// null, while token 3 goes through Materials and so fills the cache first.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level == 0)
            {
                switch (token)
                {
                    case 1: return materials;
                    case 2: return OnMaterialsChanged;
                    case 3: return Materials;
                    case 4: return BirthRate;
                    case 5: return BirthEnabled;
                    case 6: return MaximumParticles;
                    case 7: return ParticlesCount;
                    case 8: return Lifetime;
                    case 9: return TimeScale;
                    case 10: return AnimationSchedule;
                    case 11: return HasParticlesAlive;
                    default: throw new FastAccessException(token);
                }
            }
            else { return base.GetFastValue(token, level - 1); }
        }

        /// <summary>
        /// Synchronized on a static method locks on the type, so two threads cannot both build the
        /// map or read it while it is being built.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static new int GetFastAccessToken(FastTokenKey fastTokenKey, int level)
		{
				if (__FastAccessMap == null)
				{
					__FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(11)
					{
				{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.ParticleSystemComponent", "materials"), 1},
				{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.ParticleSystemComponent", "OnMaterialsChanged"), 2},
				{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.ParticleSystemComponent", "Materials"), 3},
				{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.ParticleSystemComponent", "BirthRate"), 4},
				{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.ParticleSystemComponent", "BirthEnabled"), 5},
				{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.ParticleSystemComponent", "MaximumParticles"), 6},
				{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.ParticleSystemComponent", "ParticlesCount"), 7},
				{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.ParticleSystemComponent", "Lifetime"), 8},
				{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.ParticleSystemComponent", "TimeScale"), 9},
				{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.ParticleSystemComponent", "AnimationSchedule"), 10},
				{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.ParticleSystemComponent", "HasParticlesAlive"), 11},
				};
				}

				int result;
				// Keys this class does not own are looked up in the base class with level + 1, so
				// the token that comes back already carries the deeper level.
				if (!__FastAccessMap.TryGetValue(fastTokenKey, out result))
				{
					result = SceneNodeComponent.GetFastAccessToken(fastTokenKey, level + 1);
				}
				else
				{
					// The level goes into bits 24 and up, with the token in the low bits. Example:
					// BirthRate at level 0 gives 4, and at level 2 gives 4 | (2 << 24) = 33554436.
					result |= (level << 24);
				}

				return result;
		}
    }
}
