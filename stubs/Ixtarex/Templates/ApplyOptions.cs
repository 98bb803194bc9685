// Stand-in for the Ixtarex engine's template apply options (engine library absent).
using System;

namespace Ixtarex.Templates
{
    [Flags]
    public enum ApplyOptions
    {
        None = 0,
        CreateNewNodes = 1,
        DeleteUnrootedNodes = 2,
        DeleteUntemplatedNodes = 4,
        NoUnbindTemplates = 8,
        ExcludeModifiedContent = 16,
        UpdateBase = 32,
        Default = CreateNewNodes,
        Instanced = CreateNewNodes | DeleteUnrootedNodes
    }
}
