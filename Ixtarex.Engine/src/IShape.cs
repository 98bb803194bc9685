/*
 * Declares a contract for shapes that raise a parameterless OnShapeChanged event to notify
 * subscribers.
 */
using Ixtarex.Engine;
using System;

namespace Ixtarex.Engine
{
    public interface IShape
    {
        event Action OnShapeChanged;        
    }
}
