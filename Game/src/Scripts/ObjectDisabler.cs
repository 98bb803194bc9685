/*
 * Sets the Enabled flag of its object's children and of the object's other components all at once,
 * skipping anything in the exception lists; activation turns them back on.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Scripts
{
    [Component("Scripts/ObjectDisabler")]
    public class ObjectDisabler: Component
    {
        public List<GameObject> ExceptionObjects { get; set; } = new List<GameObject>();
       
        public List<Component> ExceptionComponents { get; set; } = new List<Component>();

        /// <summary>
        /// Enable the children and components
        /// </summary>
        public override void OnActivate() => Enable();

        [Verb]
        public void Enable()
        {
            GameObject.Children.Except(ExceptionObjects).ForEach(c => c.Enabled = true);
            // The Except on this.Yield() takes the disabler out of its own sweep, so Disable
            // leaves this component enabled.
            GameObject.Components.Except(ExceptionComponents).Except(this.Yield()).ForEach(c => c.Enabled = true);
        }

        [Verb]
        public void Disable()
        {
            GameObject.Children.Except(ExceptionObjects).ForEach(c => c.Enabled = false);
            GameObject.Components.Except(ExceptionComponents).Except(this.Yield()).ForEach(c => c.Enabled = false);
        }
    }
}
