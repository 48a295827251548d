/*
 * Contract for the cached navigation list and for clearing it; NavCacheService implements it.
 */
using MyWeb.Models.Database;
using System.Collections.Generic;

namespace MyWeb.Service
{
    public interface INavCacheService
    {
        /// <summary>
        /// 查询导航
        /// </summary>
        IList<Nav> QueryNavs();

        void Remove();
    }
}
