/*
 * Empty marker interface; it declares no members of its own.
 */
namespace Game.SocialEvents
{
    public interface IHasIrisAsset
    {
    }
}
