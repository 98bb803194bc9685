/*
 * Runs a puffy fish's idle animation and adjusts the pop effect spawned for its tile. OnCreate
 * hooks the animator's events and installs PopVfxModifier on the tile, and OnDestroy undoes both,
 * so the tile keeps no handler into a destroyed component. At each clip end the animator switches
 * to an idle clip other than the current one. The pop effect gets this fish's texture offset, a
 * random fly-away clip and a backward shift.
 */
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Game.Scripts;
using Game.Utils;

namespace Game.Components
{
    [Component("Components/Puffy Fish")]
    public class PuffyFish : Component, IFastAccess
    {
        public EmbeddedAnimatorComponent Animator { get; set; }
        public Tile Tile { get; set; }
        public string PuffyFishMaterialName { get; set; }

        protected override void OnCreate()
        {
            if (this.Animator != null)
                this.Animator.EventHandlers += this.OnAnimatorEvent;
            if (this.Tile != null)
                this.Tile.PopVfxModifier = this.PopVfxModifier;
        }

        protected override void OnDestroy()
        {
            if (this.Animator != null)
                this.Animator.EventHandlers -= this.OnAnimatorEvent;
            if (this.Tile != null)
                this.Tile.PopVfxModifier = null;
        }

        private void OnAnimatorEvent(object sender, AnimatorEventArgs e)
        {
            if (e.Name == "clipEnd")
            {
                // FirstOrDefault takes the first clip starting with "idle" whose name differs from
                // the current one; if the only idle clip is already playing, the result is null.
                this.Animator.CurrentClipName = this.Animator.ClipNames.FirstOrDefault(cn => cn.StartsWith("idle") && cn != this.Animator.CurrentClipName);
            }
        }
        
        private void PopVfxModifier(GameObject vfxObject)
        {
            var meshObject = this.GameObject.GetChildByName("Mesh", false);
            var thisMaterial = meshObject.EnumerateMaterialComponents(false).FirstOrDefault(m => m.Name == this.PuffyFishMaterialName);
            var vfxMaterial = vfxObject.EnumerateMaterialComponents(false).FirstOrDefault(m => m.Name == this.PuffyFishMaterialName);
            // Copying TexOffset makes the effect's material show the same texture region as the
            // fish's own mesh material, both matched by PuffyFishMaterialName.
            if (vfxMaterial != null)
                vfxMaterial.SetPropertyValue("TexOffset", thisMaterial.GetPropertyValue("TexOffset"));
            var animator = vfxObject.GetComponent<EmbeddedAnimatorComponent>();
            // Picks one clip at random among those whose names start with "shrink_and_fly".
            animator.CurrentClipName = animator.ClipNames.Where(cn => cn.StartsWith("shrink_and_fly")).RandomElement();
            vfxObject.Translate(Vector3.Back);
        }
    }
}
