//This file is generated, do not change manually

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Util;
using System.Runtime.InteropServices;
using Ixtarex.Templates;
using static Ixtarex.Engine.PhysicsBox2D;

namespace Ixtarex.Engine
{

	/// <summary>
	/// Carries one contact between two colliders, built from the native contact record, and is what
	/// OnCollisionEnter2D and OnCollisionExit2D subscribers receive.
	/// </summary>
	public class CollisionData2D
	{
		/// <summary>
		/// The collider for the record's colliderA handle, and its rigid body; SwapComponents
		/// exchanges these with the incoming pair.
		/// </summary>
		public Collider2D collider;
		public RigidBody2D rigidBody;

		/// <summary>
		/// The collider for the record's colliderB handle, and its rigid body.
		/// </summary>
		public Collider2D incomingCollider;
		public RigidBody2D incomingRigidBody;

		/// <summary>
		/// Holds one or two contact points copied from the record; for any other pointCount the
		/// switch below leaves it null.
		/// </summary>
		public Vector2[] points;

		/// <summary>
		/// Copied unchanged from the native record, even when SwapComponents later exchanges the
		/// two sides.
		/// </summary>
		public Vector2 normal;

		/// <summary>
		/// Both handles are looked up in Collider2D.colliderHandles, so the Dictionary indexer
		/// throws KeyNotFoundException if either collider has not yet passed through OnCreate or
		/// has already left through OnDestroy.
		/// </summary>
		public CollisionData2D( ContactData2D data )
		{
			collider = Collider2D.colliderHandles[data.colliderA];
			// GetComponent's result is null-checked elsewhere in this file, so a collider without
			// a RigidBody2D can give a null here.
			rigidBody = collider.GameObject.GetComponent<RigidBody2D>();

			incomingCollider = Collider2D.colliderHandles[data.colliderB];
			incomingRigidBody = incomingCollider.GameObject.GetComponent<RigidBody2D>();
			
			// Only the first pointCount entries of the record are copied: a count of 2 gives an
			// array of point1 and point2, and a count of 1 gives point1 alone.
			switch( data.pointCount )
			{
				case 1:
					points = new Vector2[]{ data.point1 };
					break;
				case 2:
					points = new Vector2[]{ data.point1, data.point2 };
					break;
			}

			normal = data.normal;
		}

		/// <summary>
		/// Exchanges the collider and the rigid-body references between the two sides, so that one
		/// instance can be given to the other collider's handlers from its own point of view;
		/// points and normal are left as they are.
		/// </summary>
		public void SwapComponents()
		{
			var tmpCollider = collider;
			collider = incomingCollider;
			incomingCollider = tmpCollider;

			var tmpRB = rigidBody;
			rigidBody = incomingRigidBody;
			incomingRigidBody = tmpRB;
		}
	}


	/// <summary>
	/// A box collider defined by a size.
	/// </summary>
	[Component( "Physics/BoxCollider2D" )]
	public class BoxCollider2D : Collider2D, IDisposable, INativeReference
	{
		/// <summary>
		/// Address of the native box object. It is set by InitSelf, zeroed by CloseHandle, and read
		/// only through INativeReference.Self.
		/// </summary>
		[TemplateIgnore( true )]
		IntPtr self;

		/// <summary>
		/// Makes Dispose2 run its body at most once, so repeated Dispose calls are no-ops.
		/// </summary>
		bool disposed;

		[DllImport( "NativeBox2D", EntryPoint = "BoxCollider2D_Destruct", CallingConvention = CallingConvention.Cdecl )]
		static extern void BoxCollider2D_Destruct( IntPtr self );

		[DllImport( "NativeBox2D", EntryPoint = "BoxCollider2D_Construct", CallingConvention = CallingConvention.Cdecl )]
		static extern IntPtr BoxCollider2D_Construct();

		[DllImport( "NativeBox2D", EntryPoint = "BoxCollider2D_GetSize_private", CallingConvention = CallingConvention.Cdecl )]
		static extern void BoxCollider2D_GetSize_private( IntPtr self, IntPtr ret );

		[DllImport( "NativeBox2D", EntryPoint = "BoxCollider2D_SetSize_private", CallingConvention = CallingConvention.Cdecl )]
		static extern void BoxCollider2D_SetSize_private( IntPtr self, IntPtr newSize );

		[DllImport( "NativeBox2D", EntryPoint = "BoxCollider2D_GetOffset_private", CallingConvention = CallingConvention.Cdecl )]
		static extern void BoxCollider2D_GetOffset_private( IntPtr self, IntPtr ret );

		[DllImport( "NativeBox2D", EntryPoint = "BoxCollider2D_SetOffset_private", CallingConvention = CallingConvention.Cdecl )]
		static extern void BoxCollider2D_SetOffset_private( IntPtr self, IntPtr value );

		/// <summary>
		/// Reads and writes go straight to the native object, with no managed copy; a set also
		/// raises OnShapeChanged so that listeners can rebuild anything derived from the shape.
		/// </summary>
		public Vector2 Size
		{
			get { return GetSize_private(); }
			set { SetSize_private( value ); InvokeShapeChanged(); }
		}

		public Vector2 Offset
		{
			get { return GetOffset_private(); }
			set { SetOffset_private( value ); InvokeShapeChanged(); }
		}

		/// <summary>
		/// When false, CloseHandle neither destroys the native object nor zeroes the handle, so
		/// Self keeps returning the address after Dispose.
		/// </summary>
		bool autoDestroy = true;

		/// <summary>
		/// The native object must exist before Size is assigned, because the setter reads Self,
		/// which throws while the handle is zero; the initial size is 1 by 1.
		/// </summary>
		public BoxCollider2D()
		{
			ConstructNative();

			Size = Vector2.One;
		}

		/// <summary>
		/// Guards every native call: once CloseHandle has zeroed the handle, any property or method
		/// that reaches native code throws ObjectDisposedException instead of passing a zero
		/// pointer.
		/// </summary>
		[TemplateIgnore( true )]
		IntPtr INativeReference.Self
		{
			get
			{
				if (self == IntPtr.Zero)
				{
					throw new ObjectDisposedException( "Object " + GetType().Name + " is disposed." );
				}
				return self;
			}
		}

		/// <summary>
		/// Raised only from Dispose2 when disposing is true, before the native object is released,
		/// so handlers can still use Self.
		/// </summary>
		protected event Action Disposing;

		/// <summary>
		/// Passing autoDestroy false marks the native object as owned elsewhere and removes the
		/// finalizer warning for this instance.
		/// </summary>
		protected void InitSelf( IntPtr _self, bool autoDestroy = true )
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
			{
				GC.SuppressFinalize( this );
			}
		}

		/// <summary>
		/// Zeroing the handle after destruction makes Self throw from then on and keeps the native
		/// object from being destroyed twice.
		/// </summary>
		void CloseHandle()
		{
			if (self != IntPtr.Zero && autoDestroy)
			{
				BoxCollider2D_Destruct( self );
				self = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Suppressing finalization after an explicit dispose stops the finalizer's warning from
		/// being printed for this instance.
		/// </summary>
		void IDisposable.Dispose()
		{
			Dispose2( true );
			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// Goes through the interface cast so that callers of the public method and of IDisposable
		/// take the same path.
		/// </summary>
		public void Dispose()
		{
			((IDisposable)this).Dispose();
		}

		/// <summary>
		/// Order matters: Disposing listeners run while the handle is still valid, then the handle
		/// is closed, then the flag is set.
		/// </summary>
		protected virtual void Dispose2( bool disposing )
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
		/// Only writes a warning to the console; the native object is released solely through the
		/// Dispose path.
		/// </summary>
		~BoxCollider2D()
		{
			Console.WriteLine( "WARNING: Object of type BoxCollider2D was not disposed" );
		}

		/// <summary>
		/// Virtual so that a derived type can attach a different native object, for example one
		/// created with autoDestroy false.
		/// </summary>
		protected virtual void ConstructNative()
		{
			InitSelf( BoxCollider2D_Construct(), true );
		}

		/// <summary>
		/// Hands native code the address of a stack-local Vector2 to fill in, so nothing is
		/// allocated on the managed heap and the value is returned by copy.
		/// </summary>
		protected unsafe Vector2 GetSize_private()
		{
			var handle = ((INativeReference)this).Self;
			var ret = default( Vector2 );
			BoxCollider2D_GetSize_private( handle, (IntPtr)(&ret) );
			return ret;
		}

		/// <summary>
		/// The parameter copy lives on the stack, so its address stays fixed for the duration of
		/// the native call.
		/// </summary>
		protected unsafe void SetSize_private( Vector2 newSize )
		{
			BoxCollider2D_SetSize_private( ((INativeReference)this).Self, (IntPtr)(&newSize) );
		}

		protected unsafe Vector2 GetOffset_private()
		{
			var handle = ((INativeReference)this).Self;
			var ret = default( Vector2 );
			BoxCollider2D_GetOffset_private( handle, (IntPtr)(&ret) );
			return ret;
		}

		protected unsafe void SetOffset_private( Vector2 value )
		{
			BoxCollider2D_SetOffset_private( ((INativeReference)this).Self, (IntPtr)(&value) );
		}
	}


	/// <summary>
	/// A circle collider defined by a radius.
	/// </summary>
	[Component( "Physics/CircleCollider2D" )]
	public class CircleCollider2D : Collider2D, IDisposable, INativeReference
	{
		/// <summary>
		/// Same handle and disposal scheme as BoxCollider2D, bound to the circle's native entry
		/// points.
		/// </summary>
		[TemplateIgnore( true )]
		IntPtr self;

		bool disposed;

		[DllImport( "NativeBox2D", EntryPoint = "CircleCollider2D_Destruct", CallingConvention = CallingConvention.Cdecl )]
		static extern void CircleCollider2D_Destruct( IntPtr self );

		[DllImport( "NativeBox2D", EntryPoint = "CircleCollider2D_Construct", CallingConvention = CallingConvention.Cdecl )]
		static extern IntPtr CircleCollider2D_Construct();

		[DllImport( "NativeBox2D", EntryPoint = "CircleCollider2D_GetRadius_private", CallingConvention = CallingConvention.Cdecl )]
		static extern float CircleCollider2D_GetRadius_private( IntPtr self );

		[DllImport( "NativeBox2D", EntryPoint = "CircleCollider2D_SetRadius_private", CallingConvention = CallingConvention.Cdecl )]
		static extern void CircleCollider2D_SetRadius_private( IntPtr self, float value );

		[DllImport( "NativeBox2D", EntryPoint = "CircleCollider2D_GetOffset_private", CallingConvention = CallingConvention.Cdecl )]
		static extern void CircleCollider2D_GetOffset_private( IntPtr self, IntPtr ret );

		[DllImport( "NativeBox2D", EntryPoint = "CircleCollider2D_SetOffset_private", CallingConvention = CallingConvention.Cdecl )]
		static extern void CircleCollider2D_SetOffset_private( IntPtr self, IntPtr value );

		/// <summary>
		/// The radius is passed to native code as a plain float, so unlike Size and Offset no
		/// pointer marshalling is needed.
		/// </summary>
		public float Radius
		{
			get { return GetRadius_private(); }
			set { SetRadius_private( value ); InvokeShapeChanged();}
		}

		public Vector2 Offset
		{
			get { return GetOffset_private(); }
			set { SetOffset_private( value ); InvokeShapeChanged(); }
		}

		bool autoDestroy = true;

		public CircleCollider2D()
		{
			// The handle is created before Radius is set because the setter reads Self; a radius
			// of 0.5 gives a diameter of 1, matching the box's default 1 by 1 size.
			ConstructNative();

			Radius = 0.5f;
		}

		/// <summary>
		/// Throws ObjectDisposedException once CloseHandle has zeroed the handle.
		/// </summary>
		[TemplateIgnore( true )]
		IntPtr INativeReference.Self
		{
			get
			{
				if (self == IntPtr.Zero)
				{
					throw new ObjectDisposedException( "Object " + GetType().Name + " is disposed." );
				}
				return self;
			}
		}

		protected event Action Disposing;

		protected void InitSelf( IntPtr _self, bool autoDestroy = true )
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
			{
				GC.SuppressFinalize( this );
			}
		}

		/// <summary>
		/// Destroys the native circle and zeroes the handle, only when this instance owns it.
		/// </summary>
		void CloseHandle()
		{
			if (self != IntPtr.Zero && autoDestroy)
			{
				CircleCollider2D_Destruct( self );
				self = IntPtr.Zero;
			}
		}

		void IDisposable.Dispose()
		{
			Dispose2( true );
			GC.SuppressFinalize( this );
		}

		public void Dispose()
		{
			((IDisposable)this).Dispose();
		}

		protected virtual void Dispose2( bool disposing )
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
		/// Like the box finalizer, it only reports a missing Dispose and releases nothing.
		/// </summary>
		~CircleCollider2D()
		{
			Console.WriteLine( "WARNING: Object of type CircleCollider2D was not disposed" );
		}

		protected virtual void ConstructNative()
		{
			InitSelf( CircleCollider2D_Construct(), true );
		}

		protected float GetRadius_private()
		{
			return CircleCollider2D_GetRadius_private( ((INativeReference)this).Self );
		}

		protected void SetRadius_private( float value )
		{
			CircleCollider2D_SetRadius_private( ((INativeReference)this).Self, value );
		}

		/// <summary>
		/// Native code writes the offset into the local's address before it is returned.
		/// </summary>
		protected unsafe Vector2 GetOffset_private()
		{
			var handle = ((INativeReference)this).Self;
			var ret = default( Vector2 );
			CircleCollider2D_GetOffset_private( handle, (IntPtr)(&ret) );
			return ret;
		}

		protected unsafe void SetOffset_private( Vector2 value )
		{
			CircleCollider2D_SetOffset_private( ((INativeReference)this).Self, (IntPtr)(&value) );
		}
	}

	/// <summary>
	/// Collider2D describes the collider shapes attached to a GameObject for 2D physics.
	/// </summary>
	[Component( "Physics/Collider2D", isAbstract:true )]
	public class Collider2D : Component, ICollider, IShape, IDisposable, INativeReference
	{
		/// <summary>
		/// Managed copy of the layer; the getter returns this copy and never queries native code.
		/// </summary>
		CollisionLayer collisionLayer;

		/// <summary>
		/// Within this class every native call reads ((INativeReference)this).Self; since each
		/// subclass re-implements INativeReference, that call resolves to the subclass's own handle
		/// on subclass instances.
		/// </summary>
		[TemplateIgnore( true )]
		IntPtr self;

		bool disposed;

		[DllImport( "NativeBox2D", EntryPoint = "Collider2D_Destruct", CallingConvention = CallingConvention.Cdecl )]
		static extern void Collider2D_Destruct( IntPtr self );

		[DllImport( "NativeBox2D", EntryPoint = "Collider2D_GetIsTrigger_private", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		static extern bool Collider2D_GetIsTrigger_private( IntPtr self );

		[DllImport( "NativeBox2D", EntryPoint = "Collider2D_SetIsTrigger_private", CallingConvention = CallingConvention.Cdecl )]
		static extern void Collider2D_SetIsTrigger_private( IntPtr self, [MarshalAs( UnmanagedType.U1 )] bool value );

		[DllImport( "NativeBox2D", EntryPoint = "Collider2D_GetDensity", CallingConvention = CallingConvention.Cdecl )]
		static extern float Collider2D_GetDensity( IntPtr self );

		[DllImport( "NativeBox2D", EntryPoint = "Collider2D_SetDensity", CallingConvention = CallingConvention.Cdecl )]
		static extern void Collider2D_SetDensity( IntPtr self, float value );

		[DllImport( "NativeBox2D", EntryPoint = "Collider2D_GetShapeCount", CallingConvention = CallingConvention.Cdecl )]
		static extern int Collider2D_GetShapeCount( IntPtr self );

		[DllImport( "NativeBox2D", EntryPoint = "Collider2D_GetShapeVertexCount", CallingConvention = CallingConvention.Cdecl )]
		static extern int Collider2D_GetShapeVertexCount( IntPtr self, int shapeIdx );

		[DllImport( "NativeBox2D", EntryPoint = "Collider2D_GetShapeVertex", CallingConvention = CallingConvention.Cdecl )]
		static extern void Collider2D_GetShapeVertex( IntPtr self, int shapeIdx, int idx, IntPtr ret );

		[DllImport( "NativeBox2D", EntryPoint = "Collider2D_GetCurrentPhysicsMaterial", CallingConvention = CallingConvention.Cdecl )]
		static extern global::PhysicsMaterial Collider2D_GetCurrentPhysicsMaterial( IntPtr self );

		[DllImport( "NativeBox2D", EntryPoint = "Collider2D_SetCurrentPhysicsMaterial", CallingConvention = CallingConvention.Cdecl )]
		static extern void Collider2D_SetCurrentPhysicsMaterial( IntPtr self, global::PhysicsMaterial material );

		[DllImport( "NativeBox2D", EntryPoint = "Collider2D_SetCollisionLayer_private", CallingConvention = CallingConvention.Cdecl )]
		static extern void Collider2D_SetCollisionLayer_private( IntPtr self, int layerEnum );

		[DllImport( "NativeBox2D", EntryPoint = "Collider2D_UpdateFilterData", CallingConvention = CallingConvention.Cdecl )]
		static extern void Collider2D_UpdateFilterData( IntPtr self );

		/// <summary>
		/// Stored only in native code; setting IsTrigger overwrites it with 0 or 1.
		/// </summary>
		[VisibleIfNot( "IsTrigger" )]
		public float Density
		{
			get { return Collider2D_GetDensity( ((INativeReference)this).Self ); }
			set { Collider2D_SetDensity( ((INativeReference)this).Self, value ); }
		}

		/// <summary>
		/// Raised only through the public Invoke methods below, which are called from outside this
		/// class.
		/// </summary>
		public event Action<CollisionData2D> OnCollisionEnter2D;
		public event Action<CollisionData2D> OnCollisionExit2D;
		public event Action<Collider2D> OnTriggerEnter2D;
		public event Action<Collider2D> OnTriggerExit2D;

		/// <summary>
		/// Shared across all colliders and keyed by native handle, so a native contact, which
		/// carries only handles, can be mapped back to its managed component, as CollisionData2D
		/// does.
		/// </summary>
		public static Dictionary<IntPtr, Collider2D> colliderHandles = new Dictionary<IntPtr, Collider2D>( MoreRuntime.IntPtrEqualityComparer );

		/// <summary>
		/// Raised by the subclasses' shape setters and CallSetPoints after native geometry changes.
		/// </summary>
		public event Action OnShapeChanged;

		/// <summary>
		/// Name of the selected physics material; ReloadMaterialFromLibrary resets it to "default"
		/// when the library no longer lists it.
		/// </summary>
		string materialName = "default";

		bool autoDestroy = true;

		/// <summary>
		/// Setting the name applies the material right away if a PhysicsMaterialLibrary exists;
		/// with no library the name is stored and applied on a later reload.
		/// </summary>
		[Choice( "Materials" )]
		public string Material
		{
			get
			{
				return materialName;
			}
			set
			{
				materialName = value;

				FindAndApplyMaterial( materialName );
			}
		}

		/// <summary>
		/// Maps each known material name to itself, giving the choice list used by Material; with
		/// no library it is empty, and a repeated name in KnownMaterials would make ToDictionary
		/// throw.
		/// </summary>
		Dictionary<string, string> Materials
		{
			get
			{
				PhysicsMaterialLibrary library = World.GetGlobalComponent<PhysicsMaterialLibrary>();
				return library?.KnownMaterials.ToDictionary(x => x) ?? new Dictionary<string, string>();
			}
		}

		/// <summary>
		/// Maps each physics layer name to its CollisionLayer, calling World.GetPhysics() once for
		/// the list and again for each name.
		/// </summary>
		Dictionary<string, CollisionLayer> CollisionLayers
		{
			get
			{
				return World.GetPhysics()
					.Layers
					.ToDictionary( x=> x, x => World.GetPhysics().NameToCollisionLayer(x) );
			}
		}

		[Choice( "CollisionLayers" )]
		public CollisionLayer CollisionLayer
		{
			get { return collisionLayer; }
			// The managed copy is stored before the integer form from ToInt is pushed to native
			// code.
			set
			{
				collisionLayer = value;
				SetCollisionLayer_private( collisionLayer.ToInt() );
			}
		}


		public bool IsTrigger
		{
			get { return GetIsTrigger_private(); }
			// Turning trigger on sets density to 0 and turning it off sets it to 1, so any custom
			// density is lost on every change of this flag.
			set { SetIsTrigger_private( value ); Density = value ? 0f : 1f; }
		}


		/// <summary>
		/// Null-conditional invoke, so a collision with no subscribers is ignored.
		/// </summary>
		public void InvokeCollisionEnter2D( CollisionData2D data )
		{
			OnCollisionEnter2D?.Invoke( data );
		}


		public void InvokeCollisionExit2D( CollisionData2D data )
		{
			OnCollisionExit2D?.Invoke( data );
		}


		public void InvokeTriggerEnter2D( Collider2D otherCollider )
		{
			OnTriggerEnter2D?.Invoke( otherCollider );
		}


		public void InvokeTriggerExit2D( Collider2D otherCollider )
		{
			OnTriggerExit2D?.Invoke( otherCollider );
		}

		/// <summary>
		/// Protected so that only the shape-owning subclasses can announce geometry changes.
		/// </summary>
		protected void InvokeShapeChanged()
		{
			OnShapeChanged?.Invoke();
		}

		/// <summary>
		/// Subscribes to OnMaterialsLoaded before the first reload, so a material library that
		/// loads later still triggers a reload.
		/// </summary>
		protected override void OnCreate()
		{
			var matLib = World.GetGlobalComponent<PhysicsMaterialLibrary>();
			if (matLib != null)
			{
				matLib.OnMaterialsLoaded += ReloadMaterialFromLibrary;
				ReloadMaterialFromLibrary();
			}

			OnStatusChanged += Collider2D_OnStatusChanged;

			// Dictionary.Add throws if the same handle is registered twice; the handle must be
			// valid here, or Self throws before anything is added.
			colliderHandles.Add( ((INativeReference)this).Self, this );
		}

		/// <summary>
		/// Removes the handle first, while Self is still valid; after disposal Self throws and the
		/// entry could no longer be found.
		/// </summary>
		protected override void OnDestroy()
		{
			colliderHandles.Remove( ((INativeReference)this).Self );

			OnStatusChanged -= Collider2D_OnStatusChanged;

			var matLib = World.GetGlobalComponent<PhysicsMaterialLibrary>();
			if (matLib != null)
			{
				matLib.OnMaterialsLoaded -= ReloadMaterialFromLibrary;
			}
		}

		/// <summary>
		/// Reacts only when the enabled or active flag changed; other status changes leave the
		/// rigid body alone.
		/// </summary>
		void Collider2D_OnStatusChanged( object sender, StatusChangedArgs e )
		{
			if (e.EnableChanged ||e.ActiveChanged)
			{
				var rb2d = GetComponent<RigidBody2D>();
				if (rb2d != null)
				{
					// The collider is attached only while both enabled and active; losing either
					// flag detaches it, and without a RigidBody2D on the object nothing happens.
					if (e.IsEnabled && e.IsActive)
					{
						rb2d.AttachCollider( ((INativeReference)this).Self );
					}
					else
					{
						rb2d.DetachCollider( ((INativeReference)this).Self );
					}
				}
			}
		}

		/// <summary>
		/// Re-applies the current material after the library reloads, falling back to "default" if
		/// the old name vanished.
		/// </summary>
		void ReloadMaterialFromLibrary()
		{
			if (Materials.ContainsKey( Material ) == false)
			{
				// Assigns the field rather than the Material property, so the material is applied
				// once below instead of twice.
				materialName = "default";
			}

			FindAndApplyMaterial( materialName );
		}

		/// <summary>
		/// Does nothing when no PhysicsMaterialLibrary exists; otherwise it fetches the material by
		/// name and hands it to native code.
		/// </summary>
		void FindAndApplyMaterial( string nameOfmaterial )
		{
			var matLib = World.GetGlobalComponent<PhysicsMaterialLibrary>();
			if (matLib != null)
			{
				var phMat = matLib.GetMaterial( nameOfmaterial );
				SetCurrentPhysicsMaterial( phMat );
			}
		}

		/// <summary>
		/// Throws ObjectDisposedException while this class's handle is zero.
		/// </summary>
		[TemplateIgnore( true )]
		IntPtr INativeReference.Self
		{
			get
			{
				if (self == IntPtr.Zero)
				{
					throw new ObjectDisposedException( "Object " + GetType().Name + " is disposed." );
				}
				return self;
			}
		}

		protected event Action Disposing;

		protected void InitSelf( IntPtr _self, bool autoDestroy = true )
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
			{
				GC.SuppressFinalize( this );
			}
		}

		void CloseHandle()
		{
			if (self != IntPtr.Zero && autoDestroy)
			{
				Collider2D_Destruct( self );
				self = IntPtr.Zero;
			}
		}

		void IDisposable.Dispose()
		{
			Dispose2( true );
			GC.SuppressFinalize( this );
		}

		public void Dispose()
		{
			((IDisposable)this).Dispose();
		}

		/// <summary>
		/// Same idempotent dispose sequence as the subclasses, acting on this class's own handle
		/// and Disposing event.
		/// </summary>
		protected virtual void Dispose2( bool disposing )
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
		/// Like the subclass finalizers, it only reports the missing Dispose.
		/// </summary>
		~Collider2D()
		{
			Console.WriteLine( "WARNING: Object of type Collider2D was not disposed" );
		}

		protected bool GetIsTrigger_private()
		{
			return Collider2D_GetIsTrigger_private( ((INativeReference)this).Self );
		}

		protected void SetIsTrigger_private( [MarshalAs( UnmanagedType.U1 )] bool value )
		{
			Collider2D_SetIsTrigger_private( ((INativeReference)this).Self, value );
		}

		/// <summary>
		/// Number of native shapes in this collider, for use with GetShapeVertexCount and
		/// GetShapeVertex.
		/// </summary>
		public int GetShapeCount()
		{
			return Collider2D_GetShapeCount( ((INativeReference)this).Self );
		}

		public int GetShapeVertexCount( int shapeIdx )
		{
			return Collider2D_GetShapeVertexCount( ((INativeReference)this).Self, shapeIdx );
		}

		/// <summary>
		/// Native code writes the vertex for shapeIdx and idx into the local's address; no range
		/// checking happens on the managed side.
		/// </summary>
		public unsafe Vector2 GetShapeVertex( int shapeIdx, int idx )
		{
			var handle = ((INativeReference)this).Self;
			var ret = default( Vector2 );
			Collider2D_GetShapeVertex( handle, shapeIdx, idx, (IntPtr)(&ret) );
			return ret;
		}

		public global::PhysicsMaterial GetCurrentPhysicsMaterial()
		{
			return Collider2D_GetCurrentPhysicsMaterial( ((INativeReference)this).Self );
		}

		public void SetCurrentPhysicsMaterial( global::PhysicsMaterial material )
		{
			Collider2D_SetCurrentPhysicsMaterial( ((INativeReference)this).Self, material );
		}

		/// <summary>
		/// Takes the layer as an integer; the CollisionLayer setter supplies it through ToInt.
		/// </summary>
		protected void SetCollisionLayer_private( int layerEnum )
		{
			Collider2D_SetCollisionLayer_private( ((INativeReference)this).Self, layerEnum );
		}

		public void UpdateFilterData()
		{
			Collider2D_UpdateFilterData( ((INativeReference)this).Self );
		}
	}

	/// <summary>
	/// A 2D edge collider.
	/// </summary>
	[Component( "Physics/EdgeCollider2D" )]
	public class EdgeCollider2D : Collider2D, IPointsHolder, IDisposable, INativeReference
	{
		/// <summary>
		/// Managed copy of the vertices; native code sees changes only when CallSetPoints runs.
		/// </summary>
		List<Vector2> points = new List<Vector2>();

		/// <summary>
		/// Passed to native code with every point upload, so changing it re-sends all points.
		/// </summary>
		bool isShapeClosed = false;

		bool autoDestroy = true;

		[TemplateIgnore( true )]
		IntPtr self;

		bool disposed;

		[DllImport( "NativeBox2D", EntryPoint = "EdgeCollider2D_Destruct", CallingConvention = CallingConvention.Cdecl )]
		static extern void EdgeCollider2D_Destruct( IntPtr self );

		[DllImport( "NativeBox2D", EntryPoint = "EdgeCollider2D_Construct", CallingConvention = CallingConvention.Cdecl )]
		static extern IntPtr EdgeCollider2D_Construct();

		[DllImport( "NativeBox2D", EntryPoint = "EdgeCollider2D_SetPoints_private", CallingConvention = CallingConvention.Cdecl )]
		static extern void EdgeCollider2D_SetPoints_private( IntPtr self, IntPtr points, int pointCount, [MarshalAs( UnmanagedType.U1 )] bool isShapeClosed );

		/// <summary>
		/// Setting it re-uploads the current point list together with the new flag.
		/// </summary>
		public bool ClosedShape
		{
			get { return isShapeClosed; }
			set { isShapeClosed = value; CallSetPoints(); }
		}

		/// <summary>
		/// The getter returns the live list, so editing it in place changes nothing natively until
		/// the setter or ClosedShape is assigned again.
		/// </summary>
		public List<Vector2> Points
		{
			get
			{
				return points;
			}
			set
			{
				// A non-null list is kept by reference, not copied; a null value empties the
				// current list in place instead of replacing it.
				if (value != null)
				{
					points = value;
				}
				else
				{
					points.Clear();
				}

				CallSetPoints();
			}
		}

		/// <summary>
		/// Starts with no points; native code sees none until Points or ClosedShape is first set.
		/// </summary>
		public EdgeCollider2D()
		{
			ConstructNative();
		}

		unsafe void CallSetPoints()
		{
			// An empty list is sent as a zero pointer with count 0, because taking &pointsRaw[0]
			// of an empty array would throw IndexOutOfRangeException.
			if (points.Count == 0)
			{
				SetPoints_private(IntPtr.Zero, 0, isShapeClosed);
			}
			else
			{
				// The list is copied to an array and its first element pinned with fixed, so the
				// GC cannot move the memory while native code reads it.
				var pointsRaw = points.ToArray();
				fixed (Vector2* p = &pointsRaw[0])
				{
					SetPoints_private( (IntPtr)p, pointsRaw.Length, isShapeClosed );
				}
			}

			// Raised after every upload, including the empty one.
			InvokeShapeChanged();
		}

		[TemplateIgnore( true )]
		IntPtr INativeReference.Self
		{
			get
			{
				if (self == IntPtr.Zero)
				{
					throw new ObjectDisposedException( "Object " + GetType().Name + " is disposed." );
				}
				return self;
			}
		}

		protected event Action Disposing;

		protected void InitSelf( IntPtr _self, bool autoDestroy = true )
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
			{
				GC.SuppressFinalize( this );
			}
		}

		void CloseHandle()
		{
			if (self != IntPtr.Zero && autoDestroy)
			{
				EdgeCollider2D_Destruct( self );
				self = IntPtr.Zero;
			}
		}

		void IDisposable.Dispose()
		{
			Dispose2( true );
			GC.SuppressFinalize( this );
		}

		public void Dispose()
		{
			((IDisposable)this).Dispose();
		}

		protected virtual void Dispose2( bool disposing )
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

		~EdgeCollider2D()
		{
			Console.WriteLine( "WARNING: Object of type EdgeCollider2D was not disposed" );
		}

		protected virtual void ConstructNative()
		{
			InitSelf( EdgeCollider2D_Construct(), true );
		}

		/// <summary>
		/// Forwards the raw pointer, the count and the closed flag along with this collider's
		/// handle.
		/// </summary>
		protected void SetPoints_private( IntPtr points, int pointCount, [MarshalAs( UnmanagedType.U1 )] bool isShapeClosed )
		{
			EdgeCollider2D_SetPoints_private( ((INativeReference)this).Self, points, pointCount, isShapeClosed );
		}
	}

	/// <summary>
	/// A polygon.
	/// </summary>
	[Component( "Physics/PolygonCollider2D" )]
	public class PolygonCollider2D : Collider2D, IPointsHolder, IDisposable, INativeReference
	{
		/// <summary>
		/// Same storage rules as EdgeCollider2D.points: changes reach native code only through
		/// CallSetPoints.
		/// </summary>
		List<Vector2> points = new List<Vector2>();

		[TemplateIgnore( true )]
		IntPtr self;

		bool disposed;

		[DllImport( "NativeBox2D", EntryPoint = "PolygonCollider2D_Destruct", CallingConvention = CallingConvention.Cdecl )]
		static extern void PolygonCollider2D_Destruct( IntPtr self );

		[DllImport( "NativeBox2D", EntryPoint = "PolygonCollider2D_Construct", CallingConvention = CallingConvention.Cdecl )]
		static extern IntPtr PolygonCollider2D_Construct();

		[DllImport( "NativeBox2D", EntryPoint = "PolygonCollider2D_SetPoints_private", CallingConvention = CallingConvention.Cdecl )]
		static extern void PolygonCollider2D_SetPoints_private( IntPtr self, IntPtr points, int pointCount );

		/// <summary>
		/// A non-null value replaces the list by reference, null empties the existing list, and
		/// either way all points are uploaded again.
		/// </summary>
		public List<Vector2> Points
		{
			get
			{
				return points;
			}
			set
			{
				if (value != null)
				{
					points = value;
				}
				else
				{
					points.Clear();
				}

				CallSetPoints();
			}
		}

		bool autoDestroy = true;

		/// <summary>
		/// Creates the native polygon with no points until Points is first assigned.
		/// </summary>
		public PolygonCollider2D()
		{
			ConstructNative();
		}

		/// <summary>
		/// Same copy-and-pin upload as the edge collider, without the closed-shape flag.
		/// </summary>
		unsafe void CallSetPoints()
		{
			if (points.Count == 0)
			{
				// A zero pointer with count 0 clears the native polygon without indexing an empty
				// array.
				SetPoints_private( IntPtr.Zero, 0 );
			}
			else
			{
				var pointsRaw = points.ToArray();
				fixed (Vector2* p = &pointsRaw[0])
				{
					SetPoints_private( (IntPtr)p, pointsRaw.Length );
				}
			}

			InvokeShapeChanged();
		}

		[TemplateIgnore( true )]
		IntPtr INativeReference.Self
		{
			get
			{
				if (self == IntPtr.Zero)
				{
					throw new ObjectDisposedException( "Object " + GetType().Name + " is disposed." );
				}
				return self;
			}
		}

		protected event Action Disposing;

		protected void InitSelf( IntPtr _self, bool autoDestroy = true )
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
			{
				GC.SuppressFinalize( this );
			}
		}

		void CloseHandle()
		{
			if (self != IntPtr.Zero && autoDestroy)
			{
				PolygonCollider2D_Destruct( self );
				self = IntPtr.Zero;
			}
		}

		void IDisposable.Dispose()
		{
			Dispose2( true );
			GC.SuppressFinalize( this );
		}

		public void Dispose()
		{
			((IDisposable)this).Dispose();
		}

		protected virtual void Dispose2( bool disposing )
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

		~PolygonCollider2D()
		{
			Console.WriteLine( "WARNING: Object of type PolygonCollider2D was not disposed" );
		}

		protected virtual void ConstructNative()
		{
			InitSelf( PolygonCollider2D_Construct(), true );
		}

		/// <summary>
		/// Passes the pinned point data and its count with this collider's handle.
		/// </summary>
		protected void SetPoints_private( IntPtr points, int pointCount )
		{
			PolygonCollider2D_SetPoints_private( ((INativeReference)this).Self, points, pointCount );
		}
	}


}
