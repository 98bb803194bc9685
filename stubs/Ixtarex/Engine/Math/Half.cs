// Stand-in for the Ixtarex engine's Half (native engine library absent).
namespace Ixtarex.Engine
{
    public struct Half
    {
        public ushort Bits;

        public static Half FromSingle(float f) => new Half { Bits = System.BitConverter.HalfToUInt16Bits((System.Half)f) };
        public static unsafe Half FromBytes(byte* bytes) => new Half { Bits = *(ushort*)bytes };
        public unsafe void ToBytes(byte* bytes) { *(ushort*)bytes = Bits; }
        public float ToSingle() => (float)System.BitConverter.UInt16BitsToHalf(Bits);
    }
}
