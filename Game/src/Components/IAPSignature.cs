using System.Collections.Generic;

namespace Game.Components
{
    /// <summary>
    /// Purchase signatures, key and game object handed to the purchase manager. The key material is
    /// kept out of the source, so the lists stay empty and no key is set.
    /// </summary>
    public static class IAPSignature
    {
        public static readonly List<(string, string, uint, uint)> Signature = new List<(string, string, uint, uint)>();
        public static readonly uint[] Key = null;
        public static readonly (string, uint, uint) Game_Object = default;
    }
}
