/*
 * Looks up advertisements by passing the AdvertisementQuery unchanged to the injected data
 * provider and returning its results as they come.
 */
using MyWeb.DAL;
using MyWeb.Models;
using MyWeb.Models.Database;
using System.Collections.Generic;

namespace MyWeb.BLL.MSSql
{
    public class AdvertisementService : IAdvertisementService
    {
        private readonly IDataProvider _database;
        public AdvertisementService(IDataProvider db)
        {
            _database = db;
        }

        public IEnumerable<Advertisement> Query(AdvertisementQuery query)
        {
            return _database.Query<Advertisement>(query);
        }
    }
}
