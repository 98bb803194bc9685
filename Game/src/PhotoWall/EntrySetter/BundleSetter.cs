/*
 * Sets up the photo wall mesh entry for a reward chest. Before the base setup runs, it picks the
 * starting clip from the claimed state. It also subscribes a handler that, once the mesh object
 * exists, attaches an animation activator mapping the "reward" event to the get clip.
 */
using Game.Scripts;
using Ixtarex.Engine;

namespace Game.PhotoWall.EntrySetter
{
    public class BundleSetter : MeshSetter
    {
        public static string Id => "Bundle";
        public static string GetAnimationClipName => "chest_reward_line_get";
        public static string OpenAnimationClipName => "chest_open";
        public static string OpenIdleAnimationClipName => "chest_open_idle";
        public static string MoveBackAnimationClipName => "chest_reward_line_move_back";

        public bool IsClaimed { get; set; }
        public override string EntryId => Id;

        public static string GetTemplateName() => GetTemplateName(Id);

        public override void Setup()
        {
            // A claimed chest starts in the open idle pose, and an unclaimed one in the closed
            // idle loop.
            AnimationClipName = IsClaimed ? OpenIdleAnimationClipName : "chest_reward_line_idle";
            // The handler is subscribed before base.Setup is called, so it is registered by the
            // time the base runs.
            OnCreatedGameObject += AddAnimationActivator;
            base.Setup();
        }

        void AddAnimationActivator(GameObject rewardGameObject)
        {
            var animationActivator = EntryGameObject.AddComponent<AnimationActivator>();
            animationActivator.ActivationTable.Add("reward", GetAnimationClipName);
            animationActivator.MeshObject = rewardGameObject;
            animationActivator.IdleClipName = "";
        }
    }
}
