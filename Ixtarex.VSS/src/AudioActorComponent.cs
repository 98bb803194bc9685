/*
 * Mirrors a game object as an actor in the sound system when the world is not headless. OnCreate
 * resolves the template and asks the first AudioContextComponent in the world to create the actor,
 * keeping its handle in m_id; OnDestroy releases it. Each post-update pushes position, direction
 * and velocity according to CanMove, CanRotate and HasVelocity. These values come from the
 * object's transform when FollowGameObject is set, or from the stored Position and Direction
 * otherwise. ulong.MaxValue in m_id means no actor exists, and post-update skips its work then.
 */
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using System.Linq;
using Ixtarex.VSS;
using System.ComponentModel;

namespace Ixtarex.VSS
{
	[Component("Audio/VSS/AudioActor")]
	[Exposed]
	public class AudioActorComponent : Component
	{
		public AudioActorComponent() : base()
		{ }
		#region Public and Protected Methods
		public ulong Id
		{
			get { return m_id; }
		}

		protected override void OnCreate()
		{
			// In a headless world no actor is created and base.OnCreate is skipped. Otherwise the
			// stored GUID is turned back into a label through InitializationTemplate, whose setter
			// re-derives the GUID or clears both if the label is unknown.
			if (!World.Headless)
			{
				// try to match the template label from the guid:
				if (m_templateGUID != null && VoxSoundSystemFramework.ActorTemplateGUIDtoLabel.ContainsKey(m_templateGUID))
					InitializationTemplate = VoxSoundSystemFramework.ActorTemplateGUIDtoLabel[m_templateGUID];

				// Mark the template GUID as overridden.
				// Must be placed before call to CreateActor()
				SetTemplateOverride(TName.PropertyName(nameof(m_templateGUID)), true);

				m_velocity.Reset();
				CreateActor();

				base.OnCreate();
			}
		}

		public override void OnActivate()
		{
			if (!World.Headless)
			{
				// Prevent over velocity if object was deactivated and now activated at different location.
				if (Started && !Active)
				{
					m_velocity.Reset();
				}

				base.OnActivate();
			}
		}

		protected override void OnDestroy()
		{
			if (!World.Headless)
			{
				DestroyActor();
				base.OnDestroy();
			}
		}

		protected void CreateActor()
		{
			// Creation happens only once, so a second call while an actor exists does nothing. If
			// no context is found, m_id stays MaxValue.
			if (m_id == ulong.MaxValue)
			{
				if (FollowGameObject)
				{
					m_position = GameObject.WorldPosition;
					m_direction = GameObject.Front;
				}

				AudioContextComponent gameContext = GameObject.World.WorldComponents.AllComponents.OfType<AudioContextComponent>().FirstOrDefault();
				if (gameContext != null)
				{
					if (!string.IsNullOrEmpty(m_actorLabel))
					{
						m_id = gameContext.CreateActor(m_actorLabel, m_templateGUID);
					}
					else
					{
						m_id = gameContext.CreateActor(GameObject.Name, m_templateGUID);
					}
					// Initial position and direction are sent at once, since CanRotate defaults to
					// false and direction may otherwise never be sent again.
					VoxSoundSystemFramework.SetActorPosition(m_id, m_position.X, m_position.Y, m_position.Z);
					VoxSoundSystemFramework.SetActorDirection(m_id, m_direction.X, m_direction.Y, m_direction.Z);
				}
			}
		}

		protected void DestroyActor()
		{
			if (m_id != ulong.MaxValue)
			{
				VoxSoundSystemFramework.DestroyActor(m_id);
				// Resetting to MaxValue makes a repeated destroy do nothing and lets CreateActor
				// run again.
				m_id = ulong.MaxValue;
			}
		}

		public override void OnPostUpdate()
		{
			if (!World.Headless)
			{
				base.OnPostUpdate();

				if (m_id == ulong.MaxValue)
					return;

				// Update SoundSystem information for Actor
				if (CanMove)
				{
					if (FollowGameObject)
					{
						m_position = GameObject.WorldPosition;
					}
					VoxSoundSystemFramework.SetActorPosition(m_id, m_position.X, m_position.Y, m_position.Z);
				}

				if (CanRotate)
				{
					if (FollowGameObject)
					{
						m_direction = GameObject.Front;
					}
					VoxSoundSystemFramework.SetActorDirection(m_id, m_direction.X, m_direction.Y, m_direction.Z);
				}

				if (HasVelocity)
				{
					// Velocity is derived from m_position, so with CanMove off it is fed the last
					// stored position rather than the object's current one.
					m_velocity.Update(m_position, World.DeltaTime);
					Vector3 velocity = m_velocity.Value;
					VoxSoundSystemFramework.SetActorVelocity(m_id, velocity.X, velocity.Y, velocity.Z);
				}
			}
		}
		#endregion

		#region Exposed
		[Exposed]
		public void StartAction(string actionLabel)
		{
			if (!World.Headless)
			{
				if (VoxSoundSystemFramework.ActionLabeltoGUID.ContainsKey(actionLabel))
					VoxSoundSystemFramework.StartAction(VoxSoundSystemFramework.ActionLabeltoGUID[actionLabel], m_id);
			}
		}

		[Exposed]
		public void SetVariable(string variableLabel, float value)
		{
			if (!World.Headless)
			{
				VoxSoundSystemFramework.SetVariable(variableLabel, value, m_id);
			}
		}

		[Exposed]
		public void SetState(string variableLabel, string value)
		{
			if (!World.Headless)
			{
				VoxSoundSystemFramework.SetVariable(variableLabel, value, m_id);
			}
		}
		#endregion

		#region Protected and Private Members
		protected ulong m_id = ulong.MaxValue;
		protected VssVelocity m_velocity = new VssVelocity();
		protected Vector3 m_position;
		protected Vector3 m_direction;
		protected string m_actorLabel;
		protected string m_templateLabel;
		#endregion

		#region Public Properties
		public string ActorLabel
		{
			get { return m_actorLabel; }
			// CreateActor reads this only once, so a new value takes effect only before the actor
			// is created; headless worlds ignore it.
			set { if (!World.Headless) m_actorLabel = value; }
		}

		[AudioActor, Browsable(false), TemplateIgnore(true)]
		public string InitializationTemplate
		{
			get { return m_templateLabel; }
			set
			{
				if (!World.Headless)
				{
					// Unknown or null labels clear both the label and the GUID, so this setter
					// never leaves the two out of step.
					if (value != null && VoxSoundSystemFramework.ActorTemplateLabeltoGUID.ContainsKey(value))
					{
						m_templateLabel = value;
						m_templateGUID = VoxSoundSystemFramework.ActorTemplateLabeltoGUID[m_templateLabel];
					}
					else
					{
						m_templateLabel = null;
						m_templateGUID = null;
					}
				}
			}
		}

		public bool CanMove
		{
			get;
			set;
		} = true;

		public bool CanRotate
		{
			get;
			set;
		}

		public bool HasVelocity
		{
			get;
			set;
		} = true;

		[Browsable(false)]
		public int VelocityFrameCount
		{
			get { return m_velocity.AverageFrameCount; }
			set { m_velocity.AverageFrameCount = value; }
		}
		[Browsable(false), TemplateIgnore(true), Exposed]
		public Vector3 Position
		{
			get
			{
				return m_position;
			}
			set
			{
				// Ignored while FollowGameObject is set, since the transform is the source of
				// position then.
				if (!World.Headless && !FollowGameObject)
				{
					m_position = value;
				}
			}
		}

		[Browsable(false), TemplateIgnore(true), Exposed]
		public Vector3 Direction
		{
			get
			{
				return m_direction;
			}
			set
			{
				if (!World.Headless && !FollowGameObject)
				{
					m_direction = value;
				}
			}
		}

		/// <summary>
		/// Holds the actor template GUID; OnCreate marks it as a template override, and it is
		/// passed to the context when the actor is created.
		/// </summary>
		[Browsable(false)]
		public string m_templateGUID
		{
			get;
			set;
		}

		public bool FollowGameObject { get; set; } = true;
		#endregion
	}
}
