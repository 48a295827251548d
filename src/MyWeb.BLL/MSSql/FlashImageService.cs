/*
 * Flash images are read through the provider's query object and deleted one row at a time.
 */
using MyWeb.DAL;
using MyWeb.Models;
using MyWeb.Models.Database;
using System.Collections.Generic;

namespace MyWeb.BLL.MSSql
{
    public class FlashImageService : IFlashImageService
    {
        private readonly IDataProvider _database;
        public FlashImageService(IDataProvider db)
        {
            _database = db;
        }

        public void Delete(int id)
        {
            // Deletes by id with a parameter; an id with no matching row deletes nothing.
            _database.Execute("delete from FlashImages where id=@id", new { id = id });
        }

        public IEnumerable<FlashImage> Query(FlashImageQuery query)
        {
            return _database.Query<FlashImage>(query);
        }
    }
}
