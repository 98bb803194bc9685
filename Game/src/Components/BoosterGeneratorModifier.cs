namespace Game.Components
{
    using Game.Scripts.Events;
    using Ixtarex.Engine;

    /// <summary>
    /// Use this class as a base class for any custom code that will alter the BoosterGenerator configuration
    /// </summary>
    public abstract class BoosterGeneratorModifier : Component
    {
        /// <summary>
        /// Override this method to enable the BoosterGeneratorModifier
        /// </summary>
        protected abstract bool CanModify();

        /// <summary>
        /// Override this method to configure the BoosterGenerators.
        /// </summary>
        protected abstract void Modify();

        private EventManager EventManager => this.World.GetGlobalComponent<EventManager>();

        /// <summary>
        /// The hook is only active between start and stop, so a modifier applies only while its
        /// component is running.
        /// </summary>
        public override void OnStart()
        {
            this.EventManager.OnLevelStarted += this.OnLevelStarted;
        }

        /// <summary>
        /// Removing the handler stops a stopped modifier from changing generators on later levels.
        /// </summary>
        public override void OnStop()
        {
            this.EventManager.OnLevelStarted -= this.OnLevelStarted;
        }

        private void OnLevelStarted()
        {
            // The check runs again on every level start, so a modifier can apply on one level and
            // skip the next.
            if (this.CanModify())
            {
                this.Modify();
            }
        }
    }
}
