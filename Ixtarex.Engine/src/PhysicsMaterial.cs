/*
 * Pins two floats at fixed byte offsets 0 and 4, so the struct has a fixed 8-byte layout.
 */
using System.Runtime.InteropServices;
 
[StructLayout(LayoutKind.Explicit)]
public struct PhysicsMaterial
{
 
    [FieldOffset(0)]
    public float bounciness;
    [FieldOffset(4)]
    public float friction;
}
