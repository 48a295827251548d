/*
 * Declares flash-image lookup by FlashImageQuery and deletion by a single integer id.
 */
using MyWeb.Models.Database;
using System.Collections.Generic;

namespace MyWeb.BLL
{
    public interface IFlashImageService
    {
        IEnumerable<FlashImage> Query(FlashImageQuery query);
        void Delete(int id);
    }
}
