// Stand-in for the Ixtarex engine's Type extension IsEnum() (engine library absent).
using System;

namespace Ixtarex.Util
{
    public static class TypeExtensions
    {
        public static bool IsEnum(this Type type) => type.IsEnum;
    }
}
