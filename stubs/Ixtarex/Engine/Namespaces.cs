// Stand-in for Ixtarex namespaces the engine code imports but whose types are absent or unused here.
namespace Ixtarex.Plugin { }
namespace Ixtarex.GAP.Utility { }
namespace Ixtarex.Templates.Design { }
namespace Ixtarex.Engine.Editor { }
namespace Ixtarex.Engine.Library { }
namespace Ixtarex.ComponentModel { }
namespace Ixtarex.Utils { }
namespace Ixtarex.Util.Aspects { }
