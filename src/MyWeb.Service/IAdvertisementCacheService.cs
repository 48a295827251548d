/*
 * Contract for reading a cached AdvertisementInfo and clearing it with Remove.
 */
using MyWeb.Models;

namespace MyWeb.Service
{
    public interface IAdvertisementCacheService
    {
        AdvertisementInfo Query();
        void Remove();
    }
}
