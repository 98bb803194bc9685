/*
 * A tile attachment that can be darkened through fade-shader settings on its own game object, and
 * that counts as 1 when collected. On start it stores its game object as the mesh along with that
 * object's scale, and copies its Shuffleable flag onto the parent Tile if there is one. When
 * collected by something without a Container, it launches a flyer after FlyerDelayMS and destroys
 * its game object.
 */
using Game.BoardEffects;
using Game.Scripts.BoardElements;
using Game.Utils;
using Ixtarex.Engine;

namespace Game.Scripts.MarkMechanic
{
    public class Mark : Attachment, IDarkenable, ICollectable
    {
        public const string TemplateFileName = "Templates/Tiles/Mark/Mark.tx";

        public int FlyerDelayMS { get; set; } = 0;

        public bool Shuffleable { get; set; } = false;

        public TileLightUp TileLightUp
        {
            get; set;
        }

        public int CollectValue => 1;

        public override void OnStart()
        {
            MeshObj = base.GameObject;
            LocalScale = base.GameObject.LocalScale;
            if (base.GameObject.Parent.GetComponent<Tile>() is Tile tile)
            {
                tile.Shuffleable = Shuffleable;
            }
        }

        public void DarkenTile()
        {
            // Because of the null-conditional, calls made before OnStart sets MeshObj do nothing.
            MeshObj?.SetFadeToColorEnabled(enabled: true);
        }

        public void ResetDarkening()
        {
            MeshObj?.SetFadeToColorEnabled(enabled: false);
        }

        public void SetTileFadeColor(Color fadeTo)
        {
            MeshObj?.SetFadeToColorShaderParam(fadeTo);
        }

        public override void OnBeingCollected(Component tile)
        {
            // Collection by a component whose object has a Container leaves the mark in place,
            // with no flyer.
            if (tile.GetComponent<Container>() == null)
            {
                CreateFlyer(destroyOnComplete: false, FlyerDelayMS, CreateOptions.ReuseStructure);
                base.GameObject.Destroy();
            }
        }
    }
}
