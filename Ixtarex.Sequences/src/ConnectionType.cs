/*
 * A flags enum of connection roles with one bit each, so roles can be combined with bitwise OR and
 * tested per bit; Null is zero, meaning no role.
 */
using System;

namespace Ixtarex.Sequences
{
    // Direction of the connection (Input/Output)
    [Flags]
    public enum ConnectionType
    {
        Null            = 0,
        Input           = 1 << 0, // 1
        FlowInput       = 1 << 1, // 2
        Output          = 1 << 2, // 4
        FlowOutput      = 1 << 3, // 8
        EventOutput     = 1 << 4, // 16
        Parameter       = 1 << 5, // 32
        Instance        = 1 << 6, // 64
        Info            = 1 << 7, // 128
        Result      = 1 << 8 // 256
    }
}
