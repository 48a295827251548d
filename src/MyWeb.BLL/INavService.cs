/*
 * Declares nav querying and deleting, both of which take a NavQuery filter object.
 */
using MyWeb.Models.Database;
using System.Collections.Generic;

namespace MyWeb.BLL
{
    public interface INavService
    {
        IEnumerable<Nav> Query(NavQuery query);
        void Delete(NavQuery query);
    }
}
