/*
 * Receives a hit together with the kind of cluster provider causing it.
 */
namespace Game.Scripts.TapLogic
{
    public interface IHittable
    {
        void Hit(ClusterProviderType clusterProviderType);
    }
}
