/*
 * Two plain data holders, one for a named float variable's range and default and one for a named
 * list of states, whose equality and hash codes depend only on Label.
 */
using System;

namespace Ixtarex.VSS
{
    public class AudioVariableDefinition
    {
        public String Label { get; set; }
        public float Minimum { get; set; }
        public float Maximum { get; set; }
        public float Default { get; set; }

        public override bool Equals(object obj)
        {
            var d = obj as AudioVariableDefinition;
            // A definition whose Label is null is equal to nothing, not even itself, yet it hashes
            // to 0; two definitions with the same Label are equal whatever their other values.
            return d != null && Label != null && Label.Equals(d.Label);
        }
        public override int GetHashCode()
        {
            if (Label != null)
                return Label.GetHashCode();
            return 0;
        }
    }

    public class AudioStateSetDefinition
    {
        public String Label { get; set; }
        public System.Collections.Generic.List<String> States { get; set; }

        public override bool Equals(object obj)
        {
            var d = obj as AudioStateSetDefinition;
            return d != null && Label != null && Label.Equals(d.Label);
        }
        public override int GetHashCode()
        {
            if (Label != null)
                return Label.GetHashCode();
            return 0;
        }
    }

}
