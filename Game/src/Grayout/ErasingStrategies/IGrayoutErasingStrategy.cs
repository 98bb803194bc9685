/*
 * Erasing strategy that raises OnActivate with EraseEventArgs when it fires.
 */
using System;

namespace Game.Grayout.ErasingStrategies
{
    public interface IGrayoutErasingStrategy
    {
        event EventHandler<EraseEventArgs> OnActivate;
    }
}
