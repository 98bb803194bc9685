// Stand-in for the Ixtarex engine's template design-time namespace (engine library absent); GameApplication imports it.
namespace Ixtarex.Templates.Design
{
}
