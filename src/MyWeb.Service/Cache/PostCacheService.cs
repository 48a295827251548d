/*
 * Read-through cache for hot posts, keyed by topNum so each list size is stored separately. It
 * passes a lifetime value of 3600 rather than the 43200 used by the other caches.
 */
using System.Collections.Generic;
using System.Linq;
using Common;
using MyWeb.Models.Database;

namespace MyWeb.Service.Cache
{
    public class PostCacheService : IPostCacheService
    {
        protected IPostService _postService;

        public PostCacheService(IPostService postService)
        {
            _postService = postService;
        }

        public List<Post> QueryHotPosts(int topNum = 10)
        {
            List<Post> result = null;
            var resultCache = CacheHelper.Get<List<Post>>("HotPosts_" + topNum);
            if (resultCache != null)
            {
                result = resultCache;

            }
            else
            {
                result = _postService.QueryHotPosts(topNum).ToList();
                // Empty results are not stored, so when there are no hot posts each call queries
                // again.
                if (result.Any())
                    CacheHelper.Add("HotPosts_" + topNum, result, 3600);
            }
            return result;
        }
    }
}
