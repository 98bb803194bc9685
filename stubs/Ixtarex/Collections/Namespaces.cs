// Stand-in for collection namespaces of the Ixtarex engine that callers import without using a type from them (engine library absent).
namespace Ixtarex.Collections.Base
{
}

namespace Ixtarex.Engine.Collections
{
}
