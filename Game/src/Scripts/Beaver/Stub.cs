/*
 * Represents a stump the critter sits on. A hit on the stump goes to the Beaver attached to its
 * tile if that Beaver accepts it. Destroy plays the stump's destroy animation and, when the clip
 * ends, silently removes its tile from the level.
 */
using Ixtarex.Engine;
using Game.Scripts.BoardElements;
using Game.Scripts.TapLogic;

namespace Game.Scripts.Beaver
{
    [Component("Scripts/Stub", launchInEditMode: false)]
    public class Stub : Component, IHittable
    {
        /// <summary>
        /// Orders the stumps; the critter hops only to stumps numbered at least as high as its
        /// current one, picking the lowest.
        /// </summary>
        public int Number { get; set; }

        public Tile Tile
        {
            get
            {
                return GameObject.GetComponent<Tile>();
            }
        }

        public AnimationActivator AnimationActivator
        {
            get
            {
                return GameObject.GetComponent<AnimationActivator>();
            }
        }

        public void Hit(ClusterProviderType clusterProviderType)
        {
            // Only the first Beaver attachment is used; a tile without one ignores the hit.
            var beaver = Tile?.Attachments?.Find((a) => a is Beaver) as Beaver;

            if(beaver != null && beaver.CanHit())
            {
                beaver.Hit();
            }
        }

        public void Destroy()
        {
            // Subscribed before triggering; OnClipEnd removes itself, so each Destroy call
            // discards the tile once.
            AnimationActivator.OnClipEnd += OnClipEnd;
            AnimationActivator.TriggerEvent("destroy", 0);
        }

        private void OnClipEnd()
        {
            AnimationActivator.OnClipEnd -= OnClipEnd;
            World.GetGlobalComponent<Level>().SilentDiscardTile(Tile);
        }
    }
}
