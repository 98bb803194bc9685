// Stand-in for the Ixtarex engine's template node name (engine library absent).
using System;

namespace Ixtarex.Templates
{
    public enum TNameType
    {
        Property,
        Child,
        Index,
        Attribute
    }

    public struct TName : IEquatable<TName>
    {
        public TName(TNameType type, string name)
        {
            Type = type;
            Name = name;
        }

        public TNameType Type { get; }
        public string Name { get; }

        public static TName PropertyName(string name) => new TName(TNameType.Property, name);
        public static TName ChildName(string name) => new TName(TNameType.Child, name);
        public static TName IndexName(string name) => new TName(TNameType.Index, name);
        public static TName AttributeName(string name) => new TName(TNameType.Attribute, name);

        // "/child", "@attribute", "[index]", anything else names a property.
        public static TName Parse(string text)
        {
            if (string.IsNullOrEmpty(text))
                return PropertyName(text);
            if (text[0] == '/')
                return ChildName(text.Substring(1));
            if (text[0] == '@')
                return AttributeName(text.Substring(1));
            if (text[0] == '[' && text[text.Length - 1] == ']')
                return IndexName(text.Substring(1, text.Length - 2));
            return PropertyName(text);
        }

        public static implicit operator TName(string text) => Parse(text);

        public static bool operator ==(TName a, TName b) => a.Equals(b);
        public static bool operator !=(TName a, TName b) => !a.Equals(b);

        public bool Equals(TName other) => Type == other.Type && Name == other.Name;
        public override bool Equals(object obj) => obj is TName other && Equals(other);
        public override int GetHashCode() => ((int)Type * 397) ^ (Name?.GetHashCode() ?? 0);

        public string ToString(bool withPrefix, bool quoted)
        {
            var name = quoted ? "\"" + Name + "\"" : Name;
            if (!withPrefix)
                return name;
            switch (Type)
            {
                case TNameType.Child: return "/" + name;
                case TNameType.Attribute: return "@" + name;
                case TNameType.Index: return "[" + name + "]";
                default: return name;
            }
        }

        public override string ToString() => ToString(true, false);
    }
}
