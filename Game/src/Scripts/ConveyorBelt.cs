/*
 * Keeps a handler in step with the object's box collider. Activation runs it once and subscribes
 * it to shape changes, and deactivation unsubscribes it, so it reacts only while the component is
 * active.
 */
using Ixtarex.Engine;
using System.ComponentModel.Design;
using Ixtarex.Templates;
using Ixtarex.Util;
using Game.Scripts;

namespace Game.Scripts
{
    // Currently supports only BoxCollider2D.
    [Component("Scripts/ConveyorBelt",false)]
    public class ConveyorBelt: Component
    {
        public override void OnActivate()
        {
            var collider = GetComponent<Collider2D>();
            // Other collider shapes get no subscription, so the handler never runs for them.
            if ((collider is BoxCollider2D))
            {
                UpdateConveyorBeltMesh();
                collider.OnShapeChanged += UpdateConveyorBeltMesh;
            }
        }

        public override void OnDeactivate()
        {
            var collider = GetComponent<Collider2D>();
            // This unsubscribes for any collider kind. Removing a handler that was never added
            // leaves a C# event unchanged.
            if (collider != null)
               collider.OnShapeChanged -= UpdateConveyorBeltMesh;
        }

        private void UpdateConveyorBeltMesh()
        {
            var size = GetComponent<BoxCollider2D>().Size;
            var boxCollider = GetComponent<BoxCollider2D>();
        }

    }

}
