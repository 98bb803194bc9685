/*
 * Groups checks. Each ValidateTarget exposes a Test result and a message Text, and Validator runs
 * LogAssert with its file name on every target, then reports whether all Tests pass.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Util;

namespace Game.Scripts
{
    public class EmptyCollectionValidateTarget : ValidateTarget
    {
        /// <summary>
        /// Fails on a null collection and on an empty one, so a list with zero items counts as
        /// missing.
        /// </summary>
        public override bool Test => Target != null && Target.Count > 0;
        public override string Text => TargetName + " is null or missing";

        public ICollection Target { get; set; }
        public string TargetName { get; set; }
    }

    public class NullValidateTarget : ValidateTarget
    {
        public override bool Test => Target != null;
        public override string Text => TargetName + " is null or missing";
        
        public object Target { get; set; }
        public string TargetName { get; set; }
    }

    public class ValidateTarget
    {
        public virtual bool Test { get; set; }
        public virtual string Text { get; set; }

        public void LogAssert(string fileName)
        {
        }
    }

    public class Validator
    {
        public IEnumerable<ValidateTarget> ValidateTargets { get; set; }
        public string FileName { get; set; }

        /// <summary>
        /// LogAssert runs on every target before any Test is read. With no targets, All returns
        /// true. ValidateTargets must not be null.
        /// </summary>
        public bool ValidateAndLogAssert()
        {
            LogAssert();
            return Validate();
        }

        void LogAssert()
        {
            ValidateTargets.ForEach(target => target.LogAssert(FileName));
        }

        bool Validate()
        {
            return ValidateTargets.All(target => target.Test);
        }
    }
}
