/*
 * Caches the navigation list under the key Navs. On a miss it loads the valid entries ordered by
 * Sort, then Id, and caches the result only if it is non-empty. Remove drops the key so that the
 * next QueryNavs call reloads.
 */
using System.Collections.Generic;
using System.Linq;
using Common;
using MyWeb.Models.Database;

namespace MyWeb.Service.Cache
{
    public class NavCacheService : INavCacheService
    {
        private readonly IBaseService _baseService;

        public NavCacheService(IBaseService baseService)
        {
            _baseService = baseService;
        }

        public IList<Nav> QueryNavs()
        {
            List<Nav> result = null;
            var resultCache = CacheHelper.Get<List<Nav>>("Navs");
            if (resultCache != null)
            {
                result = resultCache;

            }
            else
            {
                var query = new NavQuery { IsValid = true };
                query.SetOrderBy("Sort,Id");
                result = _baseService.Query<Nav>(query);
                if (result.Any())
                    CacheHelper.Add("Navs", result, 43200);
            }
            return result;
        }
        /// <summary>
        /// Call this after changing navigation data; until then QueryNavs keeps serving the cached
        /// list.
        /// </summary>
        public void Remove()
        {
            CacheHelper.Remove("Navs");
        }
    }
}
