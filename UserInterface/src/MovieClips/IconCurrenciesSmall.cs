/*
 * IconCurrencies subclass with no added behaviour.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.MovieClips
{
    public class IconCurrenciesSmall : IconCurrencies
    {
    }
}
