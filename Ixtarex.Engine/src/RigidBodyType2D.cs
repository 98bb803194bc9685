/*
 * Enumerates rigid body kinds with implicit values Dynamic 0, Kinematic 1 and Static 2.
 */
namespace Ixtarex.Engine {
 
public enum RigidBodyType2D
{
    Dynamic,    
    Kinematic,  
    Static      
}
 
} // namespace Ixtarex.Engine
