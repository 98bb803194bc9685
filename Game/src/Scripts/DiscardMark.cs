/*
 * Destroys its own game object as soon as the CinematicComponent on that object stops; the handler
 * is hooked up in OnStart.
 */
using Ixtarex.Engine;
using System;

namespace Game.Scripts
{
    [Component("Scripts/DiscardMark")]
    public class DiscardMark: Component
    {
        private CinematicComponent cinematic;
        
        public override void OnStart()
        {
            cinematic = GetComponent<CinematicComponent>();
            cinematic.CinematicStop += Cinematic_CinematicStop;
        }

        private void Cinematic_CinematicStop(object sender, EventArgs args)
        {
            GameObject.Destroy();
        }
    }
}
