// Stand-in for the Ixtarex engine's sequence assembly registry (engine library absent).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Ixtarex.Sequences
{
    public static class AssemblyManager
    {
        public static Func<string, bool> IsExternalAssembly { get; set; }

        public static IEnumerable<Assembly> GetAllAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic);
        }
    }
}
