/*
 * Builds a swipeable row of the player's unlocked, enabled characters, narrowed to the level's
 * skill type where possible, and drives it each frame from an externally supplied displacement
 * getter. OnStart fills Entries. OnActivate then builds the Collection from Entries in the same
 * order, so collection indices and Entries indices always match, and centres it on the selected
 * character. While the row moves, UpdateCollections pauses and resumes animations as the centre
 * changes, draws an outline on the selected character and reports each loaded object's position
 * through the position setter. When the level starts, the selected character is detached and
 * animated, together with the camera, onto the character node, after which the component disables
 * itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Game.Characters.Animators;
using Game.Components;
using Game.DataTables;
using Game.Inventories;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Transitions;
using Game.Tutorials;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Characters
{

    [Component("Characters/Character selector", false)]
    public class CharacterSelector : Component, ICollectionManager
    {
        private const string kReferencesCategory = "References";
        private const string kConfigCategory = "Config";

        [Category(kReferencesCategory)] public Collection.Settings CollectionSettings { get; set; }
        [Category(kReferencesCategory)] public CameraComponent Camera { get; set; }
        [Category(kReferencesCategory)] public GameObject CameraTarget { get; set; }
        [Category(kReferencesCategory)] public GameObject CameraLevelEndTarget { get; set; }

        /// <summary>
        /// Shared duration of the character transform and camera transitions started in
        /// MoveToTopScene.
        /// </summary>
        [Category(kConfigCategory)]
        public Time EnterDetailAnimationLength { get; set; } = Time.FromSeconds(1.2f);

        [Category(kConfigCategory)] public float CharacterLevelEndScale { get; set; } = 1.0f;

        private CharacterManager characterManager;
        private CharacterDataTable characterDataTable;
        private Inventory inventory;

        /// <summary>
        /// Null until OnActivate finds at least one entry, and again after DestroyCollection; Tap,
        /// UpdateCollections and MoveToTopScene return early while it is null.
        /// </summary>
        private Collection collection;

        private GameObject characterNode;

        /// <summary>
        /// Returns the target index and the displacement handed to collection.MoveTo on every
        /// update. DestroyCollection clears it, so it must be set again after the collection is
        /// rebuilt, or the row stops moving.
        /// </summary>
        private Func<Tuple<int, float>> displacementGetter;
        /// <summary>
        /// Called once per frame for every entry whose object is loaded; unlike the displacement
        /// getter it survives DestroyCollection.
        /// </summary>
        private Action<CharacterChangedEventArgs> characterChangedFunction;

        private Coroutine characterTransitionRoutine;
        private Coroutine cameraTransitionRoutine;

        private bool outlineEnabled;
        public bool OutlineEnabled
        {
            get => outlineEnabled;
            // Switching off hides the outline on every entry at once; switching on only takes
            // effect on the next UpdateCollections, which outlines just the selected character.
            set
            {
                outlineEnabled = value;
                if (!outlineEnabled && collection != null)
                {
                    for (int i = 0; i < Entries.Length; i++) 
                    {
                        var characterObject = GetCharacterObject(i);
                        ToggleCharacterSilhuette(characterObject, false);
                    }                        
                }
            }
        }

        /// <summary>
        /// Filled in OnStart, so OnActivate must come after it.
        /// </summary>
        public CharacterData[] Entries { get; private set; }

        ICollection ICollectionManager.Entries => Entries;

        public int SelectedIndex => collection?.CenterIndex ?? -1;

        public event Action CharacterTap;
        public event EventHandler<CharacterChangedEventArgs> OnCharacterLoaded;
        public event EventHandler<CharacterUnloadedEventArgs> OnCharacterUnloaded;

        public override void OnStart()
        {
            characterDataTable = World.GetGlobalComponent<CharacterDataTable>();
            characterManager = World.GetGlobalComponent<CharacterManager>();
            inventory = World.GetGlobalComponent<Inventory>();

            var level = World.GetGlobalComponent<Level>();
            // Null disables skill filtering; this happens when the level asks for "ANY" or the
            // character filter is turned off.
            var levelRequiredSkillType = level.SkillType == "ANY" || CharacterManager.EnableCharacterFilter == false ? null : level.SkillType;

            Entries = characterDataTable.EnabledCharacters
                .Where(ch => ch.IsUnlockedIn(inventory))
                .Where(ch => levelRequiredSkillType == null || ch.UI_SkillType == levelRequiredSkillType)
                .ToArray();

            // If the skill filter leaves nothing, for example when no unlocked character has the
            // level's skill, all unlocked characters are shown instead. The list can still be
            // empty when nothing is unlocked.
            if (Entries.Length == 0)
            {
                Entries = characterDataTable.EnabledCharacters
                    .Where(ch => ch.IsUnlockedIn(inventory))
                    .ToArray();
            }

            var eventManager = World.GetGlobalComponent<EventManager>();
            // LevelStarted removes itself, so it runs at most once per subscription.
            eventManager.OnLevelStarted += LevelStarted;
        }

        /// <summary>
        /// Runs once when the level begins: an active selector sends the selected character to the
        /// top scene, and an inactive one is simply disabled.
        /// </summary>
        private void LevelStarted()
        {
            var eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnLevelStarted -= LevelStarted;

            if (Active)
            {
                var characterIndex = Entries.IndexOf(characterManager.SelectedCharacter); 

                MoveToTopScene(characterIndex);
            }
            else
            {
                Enabled = false;
            }
        }

        /// <summary>
        /// Unsubscribes in case the level never started; removing a handler that is not attached
        /// has no effect on a C# delegate.
        /// </summary>
        public override void OnStop()
        {
            var eventManager = World.GetGlobalComponent<EventManager>();
            eventManager.OnLevelStarted -= LevelStarted;
        }

        public override void OnActivate()
        {
            if (Entries.Length > 0)
            {
                CreateCollection();

                // The match is by Id; if the selected character was filtered out, the row centres
                // on the first entry instead.
                var entriesIndex = Entries.FindIndex(ch => ch.Id == characterManager.SelectedCharacter.Id);

                if (entriesIndex < 0)
                {
                    entriesIndex = 0;
                }

                // A displacement of zero places the row exactly on the entry, with no partial
                // swipe offset.
                collection.MoveTo(entriesIndex, 0.0f);
            }

            // Loaded entries copy this node's scale, and MoveToTopScene animates the selected
            // character onto it.
            characterNode = World.GetGlobalComponent<CharacterManager>().FindTargetNode();

            var collectionRootPosition = CollectionSettings.Root.LocalPosition;
            // Moves the camera over the camera target in X and Y and keeps its own Z.
            Camera.GameObject.WorldPosition = CameraTarget.WorldPosition.WithZ(Camera.GameObject.WorldPosition.Z);
        }

        private void CreateCollection()
        {
            // Meshes are taken in Entries order, which is what ties each collection index to
            // Entries[index].
            IEnumerable<string> meshes = Entries.Select(ch => ch.Mesh);

            collection = new Collection(CollectionSettings, meshes);
            collection.OnEntryLoaded += EntryLoaded;
            collection.OnEntryUnloaded += EntryUnloaded;
            collection.OnEntryBecameVisible += EntryBecameVisible;
        }

        private void DestroyCollection()
        {
            // Handlers are removed before Dispose, so anything the collection raises while
            // disposing no longer reaches this component.
            if (collection != null)
            {
                collection.OnEntryLoaded -= EntryLoaded;
                collection.OnEntryUnloaded -= EntryUnloaded;
                collection.OnEntryBecameVisible -= EntryBecameVisible;
                collection.Dispose();
                collection = null;
                // Clears the getter together with the collection so that UpdateCollections cannot
                // drive a new collection with an old getter.
                displacementGetter = null;
            }
        }

        private void DestroyTransition()
        {
            if (characterTransitionRoutine != null)
            {
                characterTransitionRoutine.Cancel();
                characterTransitionRoutine = null;
            }

            if (cameraTransitionRoutine != null)
            {
                cameraTransitionRoutine.Cancel();
                cameraTransitionRoutine = null;
            }
        }

        public override void OnDeactivate()
        {
            DestroyCollection();
            DestroyTransition();
            DlcManager.Instance.ClearMountHandlers();
        }

        protected override void OnDestroy()
        {
            DestroyCollection();
            DestroyTransition();
        }

        /// <summary>
        /// Prepares each object as the collection loads it: characters that are still unlockable in
        /// the selector get the locked tint and alternate rim light, all but the selected character
        /// start paused, and the scale is matched to the character node before listeners are told
        /// the object's position.
        /// </summary>
        private void EntryLoaded(int index, GameObject characterObject)
        {
            CharacterData character = Entries[index];
            if (characterManager.IsCharacterUnlockableInSelector(character))
            {
                characterObject.SetFadeToColorEnabled(true);
                characterObject.SetFadeToColorShaderParam(World.GetGlobalComponent<GameSettings>().LockedCharacterColorInPhotoWall);
                characterObject.ChangeRimLightTexture("Textures/Characters/rimlight.tga", "Textures/Characters/rimlight_2.tga");
            }
            if (characterManager.SelectedCharacter != character)
            {
                CharacterAnimationController characterAnimator = GetAnimationController(characterObject);
                characterAnimator?.PauseAnimation();
            }
            characterObject.MakeItClickable();
            if (characterNode != null)
            {
                characterObject.LocalScale = characterNode.LocalScale;
            }

            OnCharacterLoaded?.Invoke(this, new CharacterChangedEventArgs(index, characterObject.WorldPosition, characterObject.AppliedScale));
        }

        private void EntryUnloaded(int index)
        {
            OnCharacterUnloaded?.Invoke(this, new CharacterUnloadedEventArgs(index));
        }

        /// <summary>
        /// Any entry that scrolls into view starts paused; only a change of centre in
        /// UpdateCollections resumes one.
        /// </summary>
        private void EntryBecameVisible(GameObject characterObject)
        {
            CharacterAnimationController characterAnimator = GetAnimationController(characterObject);
            characterAnimator?.PauseAnimation();
        }

        public override void OnUpdate()
        {
            UpdateCollections();
            var myPos = Camera.GameObject.Parent.GetChildByName("TopScene", false)?.Children.FirstOrDefault(ch => ch.Name.StartsWith("TopScene_")); //Hack for 3D UI SVG Shadow
            if (myPos != null)
            {
                var pos = myPos.WorldPosition;
                myPos.WorldPosition = pos;
            }
        }

        /// <summary>
        /// Example: the centre is 2 and the getter returns (3, 0.4); after MoveTo the centre
        /// becomes 3, so entry 2 is paused and entry 3 resumed. The outline follows the character
        /// manager's selected character, which may differ from the centred one.
        /// </summary>
        private void UpdateCollections()
        {
            if (collection != null && displacementGetter != null)
            {
                int previousIndex = collection.CenterIndex;

                Tuple<int, float> targetIndex = displacementGetter();
                collection.MoveTo(targetIndex.Item1, targetIndex.Item2);

                if (previousIndex != collection.CenterIndex)
                {
                    PauseCharacterAnimation(previousIndex);
                    ResumeCharacterAnimation(collection.CenterIndex);
                }

                for (int index = 0; index < Entries.Length; index++)
                {
                    CharacterData character = Entries[index];
                    // Entries that are not loaded give null here; ToggleCharacterSilhuette ignores
                    // null, and the position callback is skipped for them.
                    GameObject characterObject = GetCharacterObject(index, false);

                    ToggleCharacterSilhuette(characterObject, outlineEnabled && characterManager.SelectedCharacter == character);

                    if (characterObject != null)
                    {
                        characterChangedFunction?.Invoke(new CharacterChangedEventArgs(index, characterObject.WorldPosition, characterObject.AppliedScale));
                    }
                }
            }
        }

        private void ToggleCharacterSilhuette(GameObject characterObject, bool enable)
        {
            if (characterObject == null)
            {
                return;
            }

            if (enable)
            {
                GameSettings gameSettings = World.GetGlobalComponent<GameSettings>();
                // Colour, width and blur all come from GameSettings, which is read each time an
                // outline is shown.
                OutlineGlow.ShowOutline(characterObject, gameSettings.SelectedCharacterSilhuetteColor,
                    gameSettings.SelectedCharacterSilhuetteOutlineWidth, gameSettings.SelectedCharacterSilhuetteBlurAmount);
            }
            else
            {
                OutlineGlow.HideOutline(characterObject);
            }
        }

        public void SetDisplacementGetter(Func<Tuple<int, float>> displacementGetter)
        {
            this.displacementGetter = displacementGetter;
        }

        public void SetCharacterPositionSetter(Action<CharacterChangedEventArgs> characterChangedFunction)
        {
            this.characterChangedFunction = characterChangedFunction;
        }    

        /// <summary>
        /// Gives (null, null) when there is no collection. Otherwise it forwards the ray to the
        /// collection and returns its hit unchanged; on a hit the character, if it has an animation
        /// controller, plays either a celebrate or a wave chosen at random, and CharacterTap is
        /// raised.
        /// </summary>
        public async Task<(GameObject target, int? index)> Tap(Line3 touchRay)
        {
            if (collection == null)
            {
                return (null, null);
            }

            (GameObject target, int? index) = await collection.Tap(touchRay);

            if (index.HasValue)
            {
                CharacterAnimationController characterAnimator = GetAnimationController(target);
                if (characterAnimator != null)
                {
                    if (Random.Range(2) == 0)
                    {
                        characterAnimator.PlayCelebrate();
                    }
                    else
                    {
                        characterAnimator.PlayWave();
                    }
                }

                CharacterTap?.Invoke();
            }

            return (target, index);
        }

        private async void MoveToTopScene(int characterIndex)
        {
            if (collection == null)
            {
                return;
            }

            // Detaching keeps the object alive through DestroyCollection, which would otherwise
            // dispose it along with the rest of the row.
            GameObject characterObject = collection.DetachObject(characterIndex);
            ToggleCharacterSilhuette(characterObject, false);

            DestroyCollection();

            ITutorial currentTutorial = World.GetGlobalComponent<TutorialManager>().CurrentTutorial;
            // Without a current tutorial the animation is shown.
            bool showAnimation = currentTutorial?.ShowCharacterSelectorToTopSceneAnimation ?? true;

            if (showAnimation)
            {
                // Animate the character
                var characterTransitioningTasks = Transitioning.Builder
                    .Transform(characterObject, ReferenceMode.World, ReferenceMode.Local)
                    .To(characterNode)
                    .Duration(EnterDetailAnimationLength)
                    .AsCompletionTask;

                // Moves the camera to the local origin in X and Y while keeping its current depth.
                Vector3 cameraTarget = Vector3.Zero.WithZ(Camera.GameObject.LocalPosition.Z);
                var cameraTransitioning = Transitioning.Builder
                    .Position(Camera.GameObject, ReferenceMode.Local)
                    .To(cameraTarget)
                    .Duration(EnterDetailAnimationLength)
                    .AsCompletionTask;

                // Both transitions were started above and run at the same time; they are awaited
                // one after the other. On cancellation the landed event is not raised and the
                // component stays enabled.
                try
                {
                    // Wait for the animations to end
                    await characterTransitioningTasks;
                    await cameraTransitioning;

                    World.GetGlobalComponent<EventManager>().OnCharacterLandedOnTopScene?.Invoke(characterObject);

                    Enabled = false;
                }
                catch (OperationCanceledException)
                {
                }
            }
            else
            {
                // Without the animation the character is hidden at once, no landed event is raised
                // and the component is not disabled.
                characterObject.Enabled = false;
            }
        }

        /// <summary>
        /// The index is a collection index, which is the same as the Entries index.
        /// </summary>
        public void ResumeCharacterAnimation(int index)
        {
            GameObject characterObject = GetCharacterObject(index);
            CharacterAnimationController characterAnimator = GetAnimationController(characterObject);
            characterAnimator?.ResumeAnimation();
        }

        public void PauseCharacterAnimation(int index)
        {
            GameObject characterObject = GetCharacterObject(index);
            CharacterAnimationController characterAnimator = GetAnimationController(characterObject);
            characterAnimator?.PauseAnimation();
        }

        /// <summary>
        /// Returns null for a null object or for one with no CharacterAnimationController, so
        /// callers use ?. on the result.
        /// </summary>
        private CharacterAnimationController GetAnimationController(GameObject character, bool isLogEnabled = true)
        {
            if (character == null)
            {
                return null;
            }

            var animatorController = character.GetComponent<CharacterAnimationController>();
            if (isLogEnabled && animatorController == null)
            {
                var error = $"GameObject {character.Name} has no component CharacterAnimationController!";
            }
            return animatorController;
        }

        private GameObject GetCharacterObject(int index, bool isLogEnabled = true)
        {
            GameObject characterObject = collection.GetObject(index);
            if (isLogEnabled && characterObject == null)
            {
                var errorMessage = $"{nameof(collection)} does not contains character on index {index}!";
                var collectionElements = collection.EntriesToString();
            }
            return characterObject;
        }

        /// <summary>
        /// WorldScale is filled from the object's AppliedScale in both places that build these
        /// arguments.
        /// </summary>
        public class CharacterChangedEventArgs : EventArgs
        {
            public int Index { get; }
            public Vector3 WorldPosition { get; }
            public Vector3 WorldScale { get; }

            public CharacterChangedEventArgs(int index, Vector3 worldPosition, Vector3 worldScale)
            {
                Index = index;
                WorldPosition = worldPosition;
                WorldScale = worldScale;
            }
        }

        public class CharacterUnloadedEventArgs : EventArgs
        {
            public int Index { get; set; }

            public CharacterUnloadedEventArgs(int index)
            {
                Index = index;
            }
        }
    }
}
