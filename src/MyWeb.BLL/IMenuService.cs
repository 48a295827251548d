/*
 * Declares one method that returns the menus matching a MenuQuery filter.
 */
using MyWeb.Models.Database;
using System.Collections.Generic;

namespace MyWeb.BLL
{
    public interface IMenuService
    {
        IEnumerable<Menu> Query(MenuQuery query);
    }
}
