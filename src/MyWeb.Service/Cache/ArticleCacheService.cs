/*
 * Read-through cache for three article-side lists: categories, hot articles and tags. Each method
 * first looks up a key in CacheHelper and returns a hit as is. On a miss it loads the list from
 * IBaseService or IArticleService and stores it only when it is non-empty. The class keeps no
 * state beyond the two injected services, so repeated calls share data only through the cache
 * keys.
 */
using System.Collections.Generic;
using System.Linq;
using Common;
using MyWeb.Models;
using MyWeb.Models.Database;

namespace MyWeb.Service.Cache
{
    public class ArticleCacheService : IArticleCacheService
    {
        private readonly IArticleService _articleService;
        private readonly IBaseService _baseService;

        public ArticleCacheService(IArticleService articleService, IBaseService baseService)
        {
            _articleService = articleService;
            _baseService = baseService;
        }

        public List<Category> QueryCategories()
        {
            List<Category> result = null;
            var resultCache = CacheHelper.Get<List<Category>>("Categories");
            if (resultCache != null)
            {
                result = resultCache;

            }
            else
            {
                result = _baseService.Query<Category>(new CategoryQuery { OrderDirection = SimpleSql.OrderDirection.Asc });
                // An empty list is returned but not cached, so every call queries again until at
                // least one category exists.
                if (result.Any())
                    CacheHelper.Add("Categories", result, 43200);
            }
            return result;
        }

        public List<Article> QueryHotArticles(int topNum)
        {
            List<Article> result = null;
            // The key includes topNum, so each size has its own entry; topNum 5 and 10 use
            // HotArticles_5 and HotArticles_10.
            var resultCache = CacheHelper.Get<List<Article>>("HotArticles_" + topNum);
            if (resultCache != null)
            {
                result = resultCache;

            }
            else
            {
                result = _articleService.QueryHotArticles(topNum).ToList();
                if (result.Any())
                    CacheHelper.Add("HotArticles_" + topNum, result, 43200);
            }
            return result;
        }

        public List<Tag> QueryTags(int num)
        {
            List<Tag> result = null;
            // The key ignores num: the full tag list is cached once and trimmed per call below.
            var resultCache = CacheHelper.Get<List<Tag>>("Tags");
            if (resultCache != null)
            {
                result = resultCache;

            }
            else
            {
                result = _articleService.QueryTags().ToList();
                if (result.Any())
                    CacheHelper.Add("Tags", result, 43200);
            }
            // Sorting and trimming run on every call, hit or miss; with 30 cached tags and num 10,
            // the 10 with the highest Count come back, and num 0 or less gives an empty list.
            return result.OrderByDescending(x => x.Count).Take(num).ToList();
        }
    }
}
