/*
 * Contract for getting the cached advertisement slots and clearing that cache.
 */
using MyWeb.Models;

namespace MyWeb.BLL
{
    public interface IAdvertisementCacheService
    {
        AdvertisementInfo Query();
        void Remove();
    }
}
