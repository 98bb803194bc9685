/*
 * A named time span in a cinematic. Equality and hashing use Name alone, so two clips with one
 * name but different times compare equal and collide as duplicates in sets.
 */
using System;

namespace Ixtarex.Engine
{
    public class Clip 
    {
        public string Name;
        public float TimeBegin;
        public float TimeEnd;
        public Clip() { }

        public Clip(Clip clip)
        {
            Name = clip.Name;
            TimeBegin = clip.TimeBegin;
            TimeEnd = clip.TimeEnd;
        }

        public override bool Equals(object obj)
        {
            if (obj is Clip)
                return Name.Equals((obj as Clip).Name);
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }
    }
}
