/*
 * Declares one method that returns the advertisements matching an AdvertisementQuery filter.
 */
using MyWeb.Models.Database;
using System.Collections.Generic;

namespace MyWeb.BLL
{
    public interface IAdvertisementService
    {
        IEnumerable<Advertisement> Query(AdvertisementQuery query);
    }
}
