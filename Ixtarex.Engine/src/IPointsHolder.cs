/*
 * Declares a contract for objects that expose a settable, mutable list of Vector2 points.
 */
using System.Collections.Generic;
namespace Ixtarex.Engine {
 
public interface IPointsHolder
{   
    List<Vector2> Points {get;set;}   
}
 
} // namespace Ixtarex.Engine
