/*
 * Lists two ways of applying force, with implicit values Force 0 and Impulse 1.
 */
namespace Ixtarex.Engine
{
  public enum ForceMode2D 
  {
    Force,
    Impulse  
  }
}
