/*
 * Checks that a fan has both its conveyor belt object and its animation player set. It reports
 * under the name of the fan's game object and returns the result of the shared validator's
 * assert-logging check.
 */
using Game.Scripts.Fan;

namespace Game.Scripts.Fan
{
    public class Validator
    {
        private readonly Scripts.Fan.Fan fan;

        public Validator(Scripts.Fan.Fan fan)
        {
            this.fan = fan;
        }
        
        public bool Validate()
        {
            // Each target is checked for null, and the name given is what gets reported for it.
            var validator = new Scripts.Validator
            {
                FileName =  fan.GameObject.Name, 
                ValidateTargets = new [] 
                {
                    new NullValidateTarget{ Target = fan.ConveyorBeltGameObject, TargetName = "ConveyorBeltGameObject" },
                    new NullValidateTarget{ Target = fan.AnimationPlayer, TargetName = "AnimationPlayer" },
                }
            };
            
            return validator.ValidateAndLogAssert();
        }
    }
}
