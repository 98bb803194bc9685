/*
 * Drives one character's state-machine animator and the visual effects of its skill. Animator
 * variables are pushed through the typed SetValue overloads, and animator events come back into
 * HandleEvent, which starts child "vfx_" objects, plays "sfx_" sounds or advances the skill
 * lifecycle. A skill moves through PlaySkillReady, PlayUseSkill, the animator's "skill_end" and
 * SkillUseEnded events, and OnFlyerEnd calls. SkillOver combines these to raise the EventManager's
 * OnSkillOver and OnSkillOverTotally. Events raised before the component has started are queued
 * and replayed in OnStart, after the stored variables have been pushed.
 */
#pragma warning disable 1591 

using System;
using System.Collections.Generic;
using System.Linq;
using Game.Animation.FlyerAnimator;
using Game.BoardEffects;
using Game.BoardElements;
using Game.Scripts;
using Game.Scripts.CharacterSkills;
using Game.Scripts.Events;
using Game.Scripts.TapLogic;
using Game.Utils;
using Game.VFX;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using Ixtarex.VSS;
using Game.Characters.Animators;
using Game.Characters.Utils;
using Game.Flyer;

namespace Game.Characters.Animators
{
  [ComponentAttribute("Animations/CharacterAnimationController", true)]
  public class CharacterAnimationController : Component, IBoardActivity, IFastAccess
  {
    /// <summary>
    /// Root state machine that ResetToIdle, ForceAnimation and ForceAnimationSequence switch the
    /// animator to before raising their events.
    /// </summary>
    public const string GenericStateMachineName = "Generic_InGame";
    public const string EventCelebrate = "Celebrate";
    public const string EventDisableForceAnimation = "DisableForceAnimation";
    public const string EventEnableForceAnimation = "EnableForceAnimation";
    public const string EventEnableForceAnimationSmooth = "EnableForceAnimationSmooth";
    public const string EventForceAnimationSequence = "ForceAnimationSequence";
    public const string EventForceAnimationSequenceNext = "ForceAnimationSequenceNext";
    public const string EventIdleEnd = "IdleEnd";
    public const string EventRandomHappiness = "RandomHappiness";
    public const string EventSkillCustomAction = "SkillCustomAction";
    public const string EventSkillCustomAction_1 = "SkillCustomAction_1";
    public const string EventSkillCustomAction_2 = "SkillCustomAction_2";
    public const string EventSkillReady = "SkillReady";
    public const string EventSkillUse = "SkillUse";
    public const string EventSkillUseEnded = "SkillUseEnded";
    public const string EventWave = "Wave";
    public const string EventLevelStartMagic = "LevelStartMagic";
    public const string LoopTwoAnimation = "LoopTwoAnimation";

    /// <summary>
    /// Animator component. 
    /// </summary>
    public CharacterAnimatorComponent Animator => GameObject?.GetComponent<CharacterAnimatorComponent>();

    /// <summary>
    /// Represents the number of IdleX animations. For example CAR_B has 2 (idle1 and idle2).
    /// This will be used to random choose one.
    /// </summary>
    public int IdleAnimCount { get => idleAnimCount; set => SetValue(nameof(IdleAnimCount), value, ref idleAnimCount); }
    /// <summary>
    /// A negative value means unset; OnStart then counts the clips whose names start with
    /// "idle_random".
    /// </summary>
    private int idleAnimCount = -1;

    /// <summary>
    /// Back to Idle after X seconds. Default 5sec.
    /// </summary>
    public float IdleWaitTime { get => idleWaitTime; set => SetValue(nameof(IdleWaitTime), value, ref idleWaitTime); }
    private float idleWaitTime = 5000f; // 5sec

    /// <summary>
    /// XZ bounding box, where happiness animatiom can be played
    /// </summary>
    public Vector3 SafeAreaMax { get => safeAreaMax; set => SetValue(nameof(SafeAreaMax), value, ref safeAreaMax); }
    private Vector3 safeAreaMax = Vector3.Zero;
    /// <summary>
    /// XZ bounding box, where happiness animatiom can be played
    /// </summary>
    public Vector3 SafeAreaMin { get => safeAreaMin; set => SetValue(nameof(SafeAreaMin), value, ref safeAreaMin); }
    private Vector3 safeAreaMin = Vector3.Zero;

    /// <summary>
    /// Doesn't do anything for the moment. -1 for infinite loop
    /// </summary>
    public int SkillUseLoop { get => skillUseLoop; set => SetValue(nameof(SkillUseLoop), value, ref skillUseLoop); }
    private int skillUseLoop = 0;

    /// <summary>
    /// If random wait, then move to this destination. In worldspace. 
    /// Will rarely happen. Only when idle_none
    /// </summary>
    public Vector3 TargetDestinationAbsolute { get => targetDestinationAbsolute; set => SetValue(nameof(TargetDestinationAbsolute), value, ref targetDestinationAbsolute); }
    private Vector3 targetDestinationAbsolute = Vector3.Zero;

    /// <summary>
    /// Raised when skill is getting ready. Allows skill systems to prepare teh character to use the skill
    /// </summary>
    public event Action OnPrepareSkillEvent;

    /// <summary>
    /// Used in combination with ForceAnimation calls. This is a variable for animator conditions, to specify clip
    /// </summary>
    [ChoiceAttribute("ClipName_Values")]
    public string ForcedAnimationClip { get => forcedAnimationClip; set => SetValue(nameof(ForcedAnimationClip), value, ref forcedAnimationClip); }
    /// <summary>
    /// Each property in this group writes its backing field and, if the animator declares a
    /// variable with the property's name, that variable too.
    /// </summary>
    private string forcedAnimationClip = String.Empty;

    /// <summary>
    /// Supplies the choices for ForcedAnimationClip, mapping each embedded clip name to itself;
    /// with no EmbeddedAnimatorComponent it is empty, and a repeated clip name would make
    /// Dictionary.Add throw.
    /// </summary>
    [TemplateIgnoreAttribute(true)]
    [PassCheckSumAttribute]
    private Dictionary<string, string> ClipName_Values
    {
      get
      {
        var clipNames = new Dictionary<string, string>();
        EmbeddedAnimatorComponent aniComp;
        if ((aniComp = GetComponent<EmbeddedAnimatorComponent>()) != null)
        {
          for (int i = 0; i < aniComp.ClipCount; i++)
          {
            var clipName = aniComp.GetClipName(i);
            clipNames.Add(clipName, clipName);
          }
        }

        return clipNames;
      }
    }

    /// <summary>
    /// Used in combination with ForceAnimation calls. This is a variable for animator conditions, to specify time
    /// </summary>
    [RangeAttribute(0f, 1f)]
    public float ForcedTime { get => forcedTime; set => SetValue(nameof(ForcedTime), value, ref forcedTime); }
    private float forcedTime = 0f;

    /// <summary>
    /// Used in combination with ForceAnimation calls. This is a variable for animator conditions, to specify if pose should be played
    /// </summary>
    public bool ForceAnimationFrame { get => forceAnimationFrame; set => SetValue(nameof(ForceAnimationFrame), value, ref forceAnimationFrame); }
    private bool forceAnimationFrame = false;

    /// <summary>
    /// Used in combination with ForceAnimation calls. This is a variable for animator conditions, to specify loop count
    /// </summary>
    public int ForceAnimationLoop { get => forceAnimationLoop; set => SetValue(nameof(ForceAnimationLoop), value, ref forceAnimationLoop); }
    private int forceAnimationLoop = 0;

    /// <summary>
    /// if true and when ForceAnimation is used, then the animator will play random idle on it's end.
    /// If not playing ForceAnimation, then whenever we want idle (previously played Force was false but true at start) character will play random idle.
    /// Used for boss skill use now.
    /// </summary>
    public bool ForceAnimationResetToIdleOnEnd { get => forceAnimationResetToIdleOnEnd; set => SetValue(nameof(ForceAnimationResetToIdleOnEnd), value, ref forceAnimationResetToIdleOnEnd); }
    private bool forceAnimationResetToIdleOnEnd = true;

    /// <summary>
    /// Used in combination with ForceAnimationSequence calls. This is a variable for animator conditions, to specify clip on sequence END
    /// </summary>
    protected string ForceAnimationSequenceEnd { get => forceAnimationSequenceEnd; set => SetValue(nameof(ForceAnimationSequenceEnd), value, ref forceAnimationSequenceEnd); }
    private string forceAnimationSequenceEnd = String.Empty;

    /// <summary>
    /// Used in combination with ForceAnimationSequence calls. This is a variable for animator conditions, to specify clip on sequence IDLE
    /// </summary>
    protected string ForceAnimationSequenceIdle { get => forceAnimationSequenceIdle; set => SetValue(nameof(ForceAnimationSequenceIdle), value, ref forceAnimationSequenceIdle); }
    private string forceAnimationSequenceIdle = String.Empty;

    /// <summary>
    /// Used in combination with ForceAnimationSequence calls. This is a variable for animator conditions, to specify clip on sequence START
    /// </summary>
    protected string ForceAnimationSequenceStart { get => forceAnimationSequenceStart; set => SetValue(nameof(ForceAnimationSequenceStart), value, ref forceAnimationSequenceStart); }
    private string forceAnimationSequenceStart = String.Empty;

    /// <summary>
    /// Variable in animator, so we know which clip, is used instead of "skill_ready_idle"
    /// Used ONLY for skill related idle. If no special skill animation, go with skill_ready_idle
    /// </summary>
    public string SkillReadyIdleDefaultClipName { get => skillReadyIdleDefaultClipName; set => SetValue(nameof(SkillReadyIdleDefaultClipName), value, ref skillReadyIdleDefaultClipName); }
    private string skillReadyIdleDefaultClipName = "skill_ready_idle";

    /// <summary>
    /// The two clip names read by the animator after LoopTwoAnimations raises LoopTwoAnimation; the
    /// second defaults to "skill_use".
    /// </summary>
    protected string LoopFirstAnimationName { get => loopFirstAnimationName; set => SetValue(nameof(LoopFirstAnimationName), value, ref loopFirstAnimationName); }
    private string loopFirstAnimationName = String.Empty;
    protected string LoopSecondAnimationName { get => loopSecondAnimationName; set => SetValue(nameof(LoopSecondAnimationName), value, ref loopSecondAnimationName); }
    private string loopSecondAnimationName = "skill_use";

    /// <summary>
    /// Number of flyers still in flight for the current skill; SkillOver waits until it reaches
    /// zero, and OnFlyerEnd counts it down.
    /// </summary>
    int _flyerCount;

    protected Character Character { get; private set; }

    /// <summary>
    /// Add reference character object so animations can adjust based on character type / power
    /// </summary>
    /// <param name="character"></param>
    public void SetCharacter(Character character) => Character = character;

    public CharacterSkill CharacterSkill => Character?.Skill;
    
    /// <summary>
    /// Because + binds tighter than ??, without a skill node this is the object position plus the
    /// skill's offset, and with no skill the lifted sum is null, so the result falls to
    /// Vector3.Zero.
    /// </summary>
    public Vector3 SkillFlyerGlobalStartPosition => SkillStartNode?.WorldPosition ?? GameObject.WorldPosition + CharacterSkill?.FlyerStartWorldPositionOffset ?? Vector3.Zero;
    public Quaternion SkillFlyerGlobalStartRotation => SkillStartNode?.WorldRotation ?? GameObject.WorldRotation;

    protected EventHandler onExecutingChanged;
    /// <summary>
    /// The IBoardActivity event is routed to the protected delegate so subclasses can raise it.
    /// </summary>
    event EventHandler IBoardActivity.OnExecutingChanged { add => onExecutingChanged += value; remove => onExecutingChanged -= value; }
    bool IBoardActivity.IsExecuting => IsExecuting;

    protected bool isExecuting;

    /// <summary>
    /// The getter reports whether the skill animation is still running, based on animEnded; the
    /// setter tracks isExecuting and notifies listeners only on a change.
    /// </summary>
    public virtual bool IsExecuting
    {
      get => !animEnded;

      set
      {
        if (value != isExecuting)
        {
          isExecuting = value;
          this.onExecutingChanged?.Invoke(this, EventArgs.Empty);
        }
      }
    }

    /// <summary>
    /// Time scale re-applied whenever the animator's root context is updated;
    /// previousGlobalTimeScale keeps the scale from before a pause, with 0 meaning not paused.
    /// </summary>
    float currentGlobalTimeScale = 1f;
    float previousGlobalTimeScale = 0f;

    public int FlyerCount { get => _flyerCount; set => _flyerCount = value; }

    public bool StartFlyerFxByDefault { get; set; } = true;

    /// <summary>
    /// Skill lifecycle flags: postponeSkillReady delays a ready request that arrives mid-skill,
    /// skillStarted spans PlayUseSkill to the final end, and skillReady blocks non-forced events.
    /// The two anim flags start true so SkillOver treats an idle controller as finished.
    /// </summary>
    bool postponeSkillReady = false, skillStarted = false, skillReady = false;
    bool animEarlyEnded = true, animEnded = true;

    public bool ApplyAnimatorsGlobalScaleOnVFX { get; set; } = false;

    /// <summary>
    /// Event names raised before OnStart; they are sent to the animator in order once it has
    /// started.
    /// </summary>
    private readonly List<string> RaiseEventQueue = new List<string>();

    public Action<Game.Animation.FlyerAnimator.FlyerParameters> FlyerParametersModifier { get; set; }

    private AudioGlobalActorComponent audioGlobalActor;

    /// <summary>
    /// A single container shared by every flyer this controller launches.
    /// </summary>
    private readonly AnimationPathDirectionByNameContainer AnimationPathDirectionByNameContainer = new();

    public GameObject SkillStartNode { get; set; }

    public FlyerTemplateNameProvider FlyerTemplateNameProvider { get; } = new FlyerTemplateNameProvider();

    /// <summary>
    /// Needs CharacterSkill to be set; the provider is refreshed with the skill's template names
    /// and the target position before choosing a name.
    /// </summary>
    protected string GetFlyerTemplateNameByPosition(Vector3 worldPosition)
    {
      FlyerTemplateNameProvider.FlyerTemplateNames = CharacterSkill.FlyerTemplateName;
      FlyerTemplateNameProvider.WorldPosition = worldPosition;
      return FlyerTemplateNameProvider?.GetFlyerTemplateName();
    }

    protected override void OnCreate()
    {
      base.OnCreate();

      // Sounds for "sfx_" events go through this actor; HandleEvent skips them when it is missing.
      audioGlobalActor = World.GetGlobalComponent<AudioGlobalActorComponent>();

      if (SkillStartNode == null)
      {
        // An explicitly assigned SkillStartNode is kept; otherwise a descendant named "skill_node"
        // is searched for recursively, and flyers start there when it exists.
        SkillStartNode = GameObject.GetChildByName("skill_node", true);
      }
    }

    public override void OnStart()
    {
      base.OnStart();

      var embed = this.GetComponent<EmbeddedAnimatorComponent>();

      // Assigning through the property also pushes the count into the animator variable
      // IdleAnimCount.
      if (IdleAnimCount < 0 && embed != null)
      {
        IdleAnimCount = Enumerable.Range(0, embed.ClipCount)
            .Count(i => embed.GetClipName(i).StartsWith("idle_random"));
      }

      // Hides every "vfx_" child so effects only show when an animator event starts them.
      StopAllVfx();

      Animator.EventHandlers += Animator_EventHandlers;
      Animator.OnRootContextUpdated += ReApplyAnimatorVariables;

      var evntMngr = World.GetGlobalComponent<EventManager>();
      evntMngr.OnSkillActivated += OnSkillClusterActivated;

      // Variables are pushed before the queued events are replayed, so transitions triggered by
      // those events see the stored values.
      ReApplyAnimatorVariables();
      RaiseEventQueue.ForEach(eventString => Animator.RaiseEvent(eventString));
      RaiseEventQueue.Clear();
    }

    /// <summary>
    /// Reacts to any skill activation broadcast by the EventManager: highlight the cluster, then
    /// chain flyer, impact and OnFlyerEnd on the cluster's first tile. Nothing happens when the
    /// character has no skill.
    /// </summary>
    protected virtual void OnSkillClusterActivated(Cluster cluster)
    {
      if (CharacterSkill != null)
      {
        HighlightTiles(cluster);

        if (StartFlyerFxByDefault)
        {
          StartFlyerFX(cluster.FirstTile, () => StartImpactFX(cluster.FirstTile, OnFlyerEnd));
        }
      }
    }

    protected virtual void HighlightTiles(Cluster cluster)
    {
      var boardEffectsMngr = World.GetGlobalComponent<BoardEffectManager>();
      // All tiles are darkened first, and only the cluster's tiles are highlighted on top of that.
      boardEffectsMngr.DarkenTiles();
      foreach (IClusterElement en in cluster)
      {
        boardEffectsMngr.HighlightSkillTile(en.Tile);
      }
    }

    /// <summary>
    /// Only ball tiles are changed. The tile keeps the template name, and the modifier runs on each
    /// pop VFX it spawns, copying the tile material's TexOffset with its Y replaced by the VFX's
    /// own "NoAdditive" Y.
    /// </summary>
    protected virtual void OverridePopVfx(Tile tile, string popVfxTemplateName)
    {
      if (tile.IsBall)
      {
        tile.PopVfxTemplateName = popVfxTemplateName;
        if (tile.TileMaterial != null)
        {
          tile.PopVfxModifier = (vfxObj) =>
          {
            // Example: tile TexOffset (0.25, 0.5) and VFX _TexOffset (0, 0.75) give (0.25, 0.75),
            // so the VFX takes the tile's horizontal offset and keeps its own vertical one.
            var matUOffset = (Vector2)tile.TileMaterial.GetPropertyValue("TexOffset");
            var noAdditiveMat = vfxObj.EnumerateMaterialComponents().Where(m => m.Name == "NoAdditive").FirstOrDefault();
            if (noAdditiveMat != null)
            {
              matUOffset.Y = ((Vector2)noAdditiveMat.GetPropertyValue("_TexOffset")).Y;
              noAdditiveMat.SetPropertyValue("_TexOffset", matUOffset);
            }
          };
        }
      }
    }

    /// <summary>
    /// Spawns the VFX at once at the tile position, with the same TexOffset adjustment as
    /// OverridePopVfx, instead of storing it on the tile.
    /// </summary>
    protected virtual void PlayCustomPopVfx(Tile tile, string vfxTemplateName)
    {
      var worldPos = tile.GameObject.WorldPosition;
      World.GetGlobalComponent<EventManager>().CreateVFX?.Invoke(vfxTemplateName, worldPos, vfxObj =>
      {
        if (tile.TileMaterial != null)
        {
          var matUOffset = (Vector2)tile.TileMaterial.GetPropertyValue("TexOffset");
          var noAdditiveMat = vfxObj.EnumerateMaterialComponents().Where(m => m.Name == "NoAdditive").FirstOrDefault();
          if (noAdditiveMat != null)
          {
            matUOffset.Y = ((Vector2)noAdditiveMat.GetPropertyValue("_TexOffset")).Y;
            noAdditiveMat.SetPropertyValue("_TexOffset", matUOffset);
          }
        }
      });
    }

    public virtual void StartFlyerFX(Tile targetTile, Action OnClipEnd = null, Action<GameObject> flyerModifier = null)
    {
      // A missing or disposed tile object skips the flyer but still calls OnClipEnd, so callback
      // chains such as flyer, impact and OnFlyerEnd still reach their end.
      if (targetTile?.GameObject?.IsDisposed() ?? true) OnClipEnd?.Invoke();
      else StartFlyerFX(targetTile.GameObject.WorldPosition, OnClipEnd, flyerModifier);
    }

    /// <summary>
    /// The template is chosen by the target position, and the start is
    /// SkillFlyerGlobalStartPosition.
    /// </summary>
    public virtual void StartFlyerFX(Vector3 endWorldPosition, Action OnClipEnd = null, Action<GameObject> flyerModifier = null) => StartFlyerFX(GetFlyerTemplateNameByPosition(endWorldPosition), SkillFlyerGlobalStartPosition, endWorldPosition, OnClipEnd, flyerModifier);

    /// <summary>
    /// Builds the flyer description from the skill's fly duration. FlyerParametersModifier can
    /// adjust it before a new FlyerAnimationController runs it, and OnClipEnd is handed to that
    /// flyer.
    /// </summary>
    public virtual void StartFlyerFX(string flyerTemplateName, Vector3 startWorldPosition, Vector3 endWorldPosition, Action OnClipEnd = null, Action<GameObject> FlyerModifier = null)
    {
      var flyerParameters = new Game.Animation.FlyerAnimator.FlyerParameters
      {
        FlyerTemplateName = flyerTemplateName,
        StartWorldPosition = startWorldPosition,
        EndWorldPosition = new FlyerPosition(endWorldPosition),
        OnClipEnd = OnClipEnd,
        FlyDuration = CharacterSkill.FlyDuration,
        FlyerModifier = FlyerModifier,
        AnimationPathDirectionByNameContainer = AnimationPathDirectionByNameContainer
      };

      FlyerParametersModifier?.Invoke(flyerParameters);

      var flyerController = new Game.Animation.FlyerAnimator.FlyerAnimationController
      {
        Parameters = flyerParameters
      };
      flyerController.StartFlyerFX();
    }

    public virtual void StartImpactFX(Tile targetTile, Action OnClipEnd = null)
    {
      // Same rule as the tile overload of StartFlyerFX: without a live tile object the callback
      // fires at once.
      if (targetTile?.GameObject?.IsDisposed() ?? true) OnClipEnd?.Invoke();
      else StartImpactFX(targetTile.GameObject.WorldPosition, OnClipEnd);
    }

    public virtual void StartImpactFX(Vector3 endWorldPosition, Action OnClipEnd = null)
    {
      // A skill without a particle template has no impact effect, so the callback runs immediately
      // and no board effects are added.
      if (string.IsNullOrEmpty(CharacterSkill.SkillParticleTemplateName))
      {
        OnClipEnd?.Invoke();
      }
      else
      {
        // Apply Skill Effects on Board before instantiating SkillParticle VFX
        var boardEffectsMngr = World.GetGlobalComponent<BoardEffectManager>();
        boardEffectsMngr.AddExplosionEffect(endWorldPosition, CharacterSkill.ExplosionForceMultiplier);
        if (CharacterSkill.BoardWaveEffect != null)
        {
          boardEffectsMngr.AddBoardWaveEffect(endWorldPosition, CharacterSkill.BoardWaveEffect);
        }
        // The callback passed to CreateVFX receives the spawned object. An animated VFX calls
        // OnClipEnd on its "clipEnd" event; a VFX without an animator is returned to the pool and
        // calls back at once.
        World.GetGlobalComponent<EventManager>().CreateVFX?.Invoke(CharacterSkill.SkillParticleTemplateName, endWorldPosition, impactVfxObj =>
        {
          var aniClip = impactVfxObj?.GetComponent<EmbeddedAnimatorComponent>();
          if (aniClip != null)
          {
            aniClip.EventHandlers += ListenForSkillParticleFxEnd;
          }
          else
          {
            World.GetGlobalComponent<VFXPoolManager>()?.DestroyVfxInstance(impactVfxObj);
            OnClipEnd?.Invoke();
          }
        });

        // Removes itself from the VFX's animator before calling back, so a replayed clip cannot
        // invoke OnClipEnd twice.
        void ListenForSkillParticleFxEnd(object sender, AnimatorEventArgs e)
        {
          if (e.Name == "clipEnd")
          {
            ((GameObject)sender).GetComponent<EmbeddedAnimatorComponent>().EventHandlers -= ListenForSkillParticleFxEnd;
            OnClipEnd?.Invoke();
          }
        }
      }
    }

    /// <summary>
    /// Counts down only while flyers are pending. Extra calls at zero do nothing, and the last
    /// flyer lets SkillOver finish a skill whose animation ended first.
    /// </summary>
    public void OnFlyerEnd()
    {
      if (_flyerCount > 0)
      {
        --_flyerCount;
        if (_flyerCount <= 0)
        {
          SkillOver();
        }
      }
    }

    void OnAnimationEarlyEnd()
    {
      animEarlyEnded = true;
      SkillOver();
    }
    private void OnAnimationEnd()
    {
      animEnded = true;
      SkillOver();
    }

    /// <summary>
    /// Runs on early end, full end and the last flyer, and acts only after PlayUseSkill while no
    /// flyer is pending. OnSkillOver fires when exactly one of the two anim flags is set. Example:
    /// "skill_end" sets early-ended only, so OnSkillOver fires; SkillUseEnded then sets both, so
    /// only OnSkillOverTotally fires and a postponed ready is replayed.
    /// </summary>
    void SkillOver()
    {
      if (skillStarted && _flyerCount <= 0)
      {
        // If the animation end is different than the animation early end, then that
        // mean that we are at the recovery phase of the skill end (hit reaction end)
        if (animEnded != animEarlyEnded)
        {
          World.GetGlobalComponent<EventManager>().OnSkillOver?.Invoke();
        }

        // If the animation has ended, then it's really the end of the skill.
        if (animEnded)
        {
          skillStarted = false;
          World.GetGlobalComponent<EventManager>().OnSkillOverTotally?.Invoke();
          
          if (postponeSkillReady)
          {
            PlaySkillReady();
          }
        }
      }
      // Every call clears skillReady, whether or not the skill had started.
      skillReady = false;
    }

    void StartVfx(string vfxName)
    {
      // The animator event name equals the child object's name, and every matching descendant is
      // started.
      var vfxes = GameObject.GetChildrenByName(vfxName, true);
      foreach (var vfx in vfxes)
      {
        var vfxAni = vfx?.GetComponent<EmbeddedAnimatorComponent>();
        if (vfxAni != null)
        {
          // A stopper left from an earlier run is removed, so a VFX restarted before its particles
          // stopped is not disabled by the old stop callback.
          var speedScaler = vfx.GetComponent<ParticleSystemStopper>();
          if (speedScaler != null)
          {
            vfx.RemoveComponent(speedScaler);
          }
          vfx.Enabled = true;
          // The VFX follows the animator's global scale only when ApplyAnimatorsGlobalScaleOnVFX
          // is set; otherwise it plays at normal speed.
          vfxAni.TimeScale = ApplyAnimatorsGlobalScaleOnVFX ? Animator.GlobalTimeScale : 1.0f;
          vfxAni.Time = 0;
          vfxAni.EventHandlers += VfxEventHandler;
        }
      }
    }
    /// <summary>
    /// Disabling the object and zeroing scale and time leaves the VFX ready for StartVfx to replay
    /// from the beginning.
    /// </summary>
    void StopVfx(GameObject vfxObject)
    {
      var vfxAni = vfxObject?.GetComponent<EmbeddedAnimatorComponent>();
      if (vfxAni != null)
      {
        vfxObject.Enabled = false;
        vfxAni.TimeScale = 0;
        vfxAni.Time = 0;
      }
    }

    void StopAllVfx()
    {
      var vfxes = GameObject.AllChildren.Where(c => c.Name.StartsWith("vfx_"));
      foreach (var vfx in vfxes)
      {
        StopVfx(vfx);
      }
    }

    /// <summary>
    /// When a started VFX clip ends, the handler unsubscribes. With particles, a
    /// ParticleSystemStopper is attached and the object is disabled only once it reports stopped,
    /// so live particles are not cut off; without particles it stops at once.
    /// </summary>
    void VfxEventHandler(object sender, AnimatorEventArgs e)
    {
      if (e.Name == "clipEnd")
      {
        var vfxObject = (GameObject)sender;
        var vfxAni = vfxObject?.GetComponent<EmbeddedAnimatorComponent>();
        if (vfxAni != null)
        {
          vfxAni.EventHandlers -= VfxEventHandler;
        }
        var hasParticle = vfxObject.AllComponents.OfType<ParticleSystemComponent>().Any();
        if (hasParticle)
        {
          var speedScaler = vfxObject.AddComponent<ParticleSystemStopper>();
          speedScaler.OnStopped += (stopSender, stopArgs) => StopVfx(vfxObject);
        }
        else
        {
          StopVfx(vfxObject);
        }
      }
    }

    /// <summary>
    /// Runs at start and whenever the animator's root context is updated. TakeValue clears each
    /// field so that assigning through the property sees a change and writes the animator variable
    /// again. Example: loop 2 is taken, the field becomes 0 and setting 2 pushes it; a stored 0
    /// equals the cleared field and is not pushed.
    /// </summary>
    void ReApplyAnimatorVariables()
    {
      // Restores the paused or running time scale, which a new root context would otherwise lose.
      Animator.GlobalTimeScale = currentGlobalTimeScale;

      ForceAnimationFrame = TakeValue(ref forceAnimationFrame);
      ForceAnimationLoop = TakeValue(ref forceAnimationLoop);
      ForceAnimationResetToIdleOnEnd = TakeValue(ref forceAnimationResetToIdleOnEnd);
      ForceAnimationSequenceEnd = TakeValue(ref forceAnimationSequenceEnd);
      ForceAnimationSequenceIdle = TakeValue(ref forceAnimationSequenceIdle);
      ForceAnimationSequenceStart = TakeValue(ref forceAnimationSequenceStart);
      ForcedAnimationClip = TakeValue(ref forcedAnimationClip);
      SkillReadyIdleDefaultClipName = TakeValue(ref skillReadyIdleDefaultClipName);
      ForcedTime = TakeValue(ref forcedTime);

      IdleAnimCount = TakeValue(ref idleAnimCount);
      IdleWaitTime = TakeValue(ref idleWaitTime);
      SafeAreaMax = TakeValue(ref safeAreaMax);
      SafeAreaMin = TakeValue(ref safeAreaMin);
      SkillUseLoop = TakeValue(ref skillUseLoop);
      TargetDestinationAbsolute = TakeValue(ref targetDestinationAbsolute);

      LoopFirstAnimationName = TakeValue(ref loopFirstAnimationName);
      LoopSecondAnimationName = TakeValue(ref loopSecondAnimationName);

      // A pose that was active is re-entered by raising the enable event directly, bypassing
      // RaiseEvent.
      if (ForceAnimationFrame)
      {
        Animator.RaiseEvent(EventEnableForceAnimation);
      }
    }

    /// <summary>
    /// Returns the stored value and resets the field to default, so the next assignment is pushed to the animator again
    /// </summary>
    internal static T TakeValue<T>(ref T value)
    {
      var current = value;
      value = default(T);
      return current;
    }

    /// <summary>
    /// Unsubscribes from the EventManager and the animator that OnStart subscribed to, so a stopped
    /// controller receives no skill or animator events.
    /// </summary>
    public override void OnStop()
    {
      var evntMngr = World.GetGlobalComponent<EventManager>();
      evntMngr.OnSkillActivated -= OnSkillClusterActivated;

      Animator.OnRootContextUpdated -= ReApplyAnimatorVariables;
      Animator.EventHandlers -= Animator_EventHandlers;

      base.OnStop();
    }

    /// <summary>
    /// Routing is by prefix first, so an event named "vfx_…" or "sfx_…" never reaches the skill
    /// cases. Unknown names are ignored.
    /// </summary>
    public void HandleEvent(string eventName)
    {
      if (eventName.StartsWith("vfx_"))
      {
        StartVfx(eventName);
      }
      else if (eventName.StartsWith("sfx_"))
      {
        audioGlobalActor?.StartAction(eventName);
      }
      else
      {
        switch (eventName)
        {
          // The animator's "skill_use" event lets skill systems prepare the character through
          // OnPrepareSkillEvent.
          case "skill_use":
            OnPrepareSkillEvent?.Invoke();
            break;

          case "skill_end":
            OnAnimationEarlyEnd();
            break;

          case CharacterAnimationController.EventSkillUseEnded:
            // While a ready request is postponed, the controller does not reset to idle, because
            // SkillOver is about to play the ready animation.
            if (!postponeSkillReady)
            {
              ResetToIdle();
            }
            OnAnimationEnd();
            break;

          case CharacterAnimationController.EventDisableForceAnimation:
            OnForceAnimationDisabled?.Invoke();
            break;
        }
      }
    }
    public event Action OnForceAnimationDisabled;

    protected virtual void Animator_EventHandlers(object sender, AnimatorEventArgs eventArgs) => HandleEvent(eventArgs.Name);

    /// <summary>
    /// The pre-pause scale is saved only when the current scale is non-zero, so a second pause does
    /// not overwrite it. Example: scale 1.5, pause, pause, resume restores 1.5.
    /// </summary>
    public void PauseAnimation()
    {
      if (Animator.GlobalTimeScale != 0f)
      {
        previousGlobalTimeScale = Animator.GlobalTimeScale;
      }
      Animator.GlobalTimeScale = currentGlobalTimeScale = 0f;
    }

    public void ResumeAnimation()
    {
      // Does nothing unless a pause saved a scale; clearing it afterwards makes a repeated resume
      // a no-op.
      if (previousGlobalTimeScale != 0f)
      {
        Animator.GlobalTimeScale = currentGlobalTimeScale = previousGlobalTimeScale;
        previousGlobalTimeScale = 0f;
      }
    }

    /// <summary>
    /// Clears pose and loop through the properties so the animator variables change before the
    /// disable event, which is forced through even during a skill.
    /// </summary>
    public void ResetToIdle()
    {
      Animator.RootStateMachine = GenericStateMachineName;
      ForceAnimationFrame = false;
      ForceAnimationLoop = 0;
      RaiseEvent(EventDisableForceAnimation, true);
    }

    public void ForceAnimationAtFrame(string clipName, int frameNumber)
    {
      var anims = GetComponent<EmbeddedAnimatorComponent>();
      // An empty clip name falls back to "idle". A name the component does not know returns a
      // negative index, and then nothing is forced.
      if (string.IsNullOrEmpty(clipName))
      {
        clipName = "idle";
      }
      var index = anims.GetClipIndex(clipName);

      if (index >= 0)
      {
        var length = anims.GetClipLength(index);
        // The result is clamped to [0, 1]. Example: frame 15 on a clip of length 1000 gives 15 ×
        // 33.333332 / 1000 ≈ 0.5, and frames past the end clamp to 1.
        var normalizedTime = GameMath.Clamp01(frameNumber * 33.333332f / length);

        ForceAnimation(clipName, normalizedTime, true, 0, true, false);
      }
    }

    /// <summary>
    /// Turns off the state-machine animator and freezes the embedded animator on the given clip at
    /// timeMS, with time scale 0; the state machine stays off until something re-enables it.
    /// </summary>
    public void DisableAnimatorWithClip(string clipName, float timeMS = 0f)
    {
      Animator.Enabled = false;

      var anims = GetComponent<EmbeddedAnimatorComponent>();
      anims.CurrentClipName = clipName;
      anims.TimeScale = 0;
      anims.TransitionLength = 1f;
      anims.TimeMS = timeMS;
    }

    /// <summary>
    /// The properties are set before the event is raised so that the animator's conditions read the
    /// new clip, time, pose, loop and reset values; the event is always forced, even during a
    /// skill.
    /// </summary>
    public void ForceAnimation(string clipName, float normalizedTime = 0f, bool pose = true, int loop = 0, bool resetToIdleOnEnd = true, bool smooth = false)
    {
      Animator.RootStateMachine = GenericStateMachineName;
      ForcedAnimationClip = clipName;
      ForcedTime = normalizedTime;
      ForceAnimationFrame = pose;
      ForceAnimationLoop = loop;
      ForceAnimationResetToIdleOnEnd = resetToIdleOnEnd;
      RaiseEvent(smooth ? EventEnableForceAnimationSmooth : EventEnableForceAnimation, true);
    }

    /// <summary>
    /// Stores the start, idle and end clips for the sequence; ForceAnimationSequenceNext then
    /// advances it by raising the next event.
    /// </summary>
    public void ForceAnimationSequence(string start, string idle, string end)
    {
      Animator.RootStateMachine = GenericStateMachineName;
      ForceAnimationSequenceStart = start;
      ForceAnimationSequenceIdle = idle;
      ForceAnimationSequenceEnd = end;
      RaiseEvent(EventForceAnimationSequence, true);
    }

    /// <summary>
    /// Unlike the forcing methods, this keeps the current root state machine and only sets the two
    /// loop clip names before raising the event.
    /// </summary>
    public void LoopTwoAnimations(string animationClip1, string animationClip2)
    {
      LoopFirstAnimationName = animationClip1;
      LoopSecondAnimationName = animationClip2;

      RaiseEvent(LoopTwoAnimation, true);
    }

    public void ForceAnimationSequenceNext() => RaiseEvent(EventForceAnimationSequenceNext, true);

    /// <summary>
    /// Marks both anim ends as pending so SkillOver waits for the animator's "skill_end" and
    /// SkillUseEnded events before reporting completion.
    /// </summary>
    public void PlayUseSkill()
    {
      animEnded = false;
      animEarlyEnded = false;
      skillStarted = true;
      RaiseEvent(EventSkillUse, true);
    }

    /// <summary>
    /// Outside a skill the ready animation plays at once and clears any postponement. During a
    /// skill the request is only remembered, and SkillOver replays it after the skill ends totally.
    /// </summary>
    public void PlaySkillReady()
    {
      if (!skillStarted)
      {
        if (postponeSkillReady)
        {
          postponeSkillReady = false;
        }
        skillReady = true;
        RaiseEvent(EventSkillReady, true);
      }
      else
      {
        if (!postponeSkillReady)
        {
          postponeSkillReady = true;
        }
      }
    }

    public void PlayerLevelStartMagic() => RaiseEvent(EventLevelStartMagic, true);

    /// <summary>
    /// These three default to not forced, so they are dropped while a skill is ready or running.
    /// </summary>
    public void PlayCelebrate(bool forceOnSkill = false) => RaiseEvent(EventCelebrate, forceOnSkill);

    public void PlayWave(bool forceOnSkill = false) => RaiseEvent(EventWave, forceOnSkill);

    public void PlayRandomHappiness(bool forceOnSkill = false) => RaiseEvent(EventRandomHappiness, forceOnSkill);

    /// <summary>
    /// Non-forced events are dropped while a skill is ready or started. Before OnStart, events are
    /// queued rather than sent, and OnStart replays them after pushing the variables.
    /// </summary>
    public void RaiseEvent(string eventName, bool forceOnSkill = true)
    {
      if (!forceOnSkill && (skillReady || skillStarted))
      {
        return;
      }

      if (Started)
      {
        Animator.RaiseEvent(eventName);
      }
      else
      {
        RaiseEventQueue.Add(eventName);
      }
    }

    /// <summary>
    /// True only when the skill implements IAreaSkill and has at least one selected area.
    /// </summary>
    public bool HasAreaOfEffect()
    {
      var areaOfEffect = (CharacterSkill as IAreaSkill)?.AreaOfEffect;
      return areaOfEffect != null && areaOfEffect.SelectedAreas.Any();
    }

    /// <summary>
    /// Assumes an area skill with an area set, as HasAreaOfEffect checks; the first area's bounding
    /// centre is converted to a world position.
    /// </summary>
    public Vector3 GetSkillAreaWorldPosition()
    {
      var areaSkill = CharacterSkill as IAreaSkill;
      var areaBounding = areaSkill.AreaOfEffect.GetFirstAreaBounding();

      Vector3 areaBoundingWorldOffset = LevelEditorHelper.ToVector3(areaBounding.Center);
      return areaBoundingWorldOffset;
    }

    /// <summary>
    /// Each overload stores the value only when it changed. It pushes the value to the animator
    /// variable whose name matches the property, and skips the push when GetVariableIndex returns
    /// -1.
    /// </summary>
    private void SetValue(string name, Vector3 newValue, ref Vector3 propValue)
    {
      if (propValue != newValue)
      {
        propValue = newValue;
        var idx = Animator.GetVariableIndex(name);
        if (idx != -1) Animator.SetVector3Value(idx, newValue);
      }
    }
    private void SetValue(string name, string newValue, ref string propValue)
    {
      if (propValue != newValue)
      {
        propValue = newValue;
        var idx = Animator.GetVariableIndex(name);
        if (idx != -1) Animator.SetStringValue(idx, newValue);
      }
    }
    private void SetValue(string name, float newValue, ref float propValue)
    {
      if (propValue != newValue)
      {
        propValue = newValue;
        var idx = Animator.GetVariableIndex(name);
        if (idx != -1) Animator.SetFloatValue(idx, newValue);
      }
    }
    private void SetValue(string name, int newValue, ref int propValue)
    {
      if (propValue != newValue)
      {
        propValue = newValue;
        var idx = Animator.GetVariableIndex(name);
        if (idx != -1) Animator.SetIntValue(idx, newValue);
      }
    }
    private void SetValue(string name, bool newValue, ref bool propValue)
    {
      if (propValue != newValue)
      {
        propValue = newValue;
        var idx = Animator.GetVariableIndex(name);
        if (idx != -1) Animator.SetBoolValue(idx, newValue);
      }
    }
  }
}

#pragma warning restore 1591
