/*
 * Serves the most-used tags. The full tag list from IArticleService is kept in CacheHelper under
 * "Tags", and each call only sorts and trims it.
 */
using Common;
using MyWeb.Models;
using MyWeb.Models.Database;
using System.Collections.Generic;
using System.Linq;

namespace MyWeb.BLL.Cache
{
    public class ArticleCacheService : IArticleCacheService
    {
        readonly IArticleService _articleService;

        public ArticleCacheService(IArticleService articleService)
        {
            _articleService = articleService;
        }


        public List<Tag> QueryTags(int num)
        {
            IEnumerable<Tag> tags = null;
            List<Tag> ret = CacheHelper.Get<List<Tag>>("Tags");
            if (ret != null)
            {
                tags = ret;
            }
            else
            {
                tags = _articleService.QueryTags();
                if (tags.Any())
                {
                    CacheHelper.Add("Tags", tags, 12 * 60 * 60);
                }
            }

            // Different num values share one cached list. For example, counts 9, 4 and 7 with num
            // 2 give the tags with 9 and 7. An empty result from the service is not cached, so it
            // is fetched again on the next call.
            return tags.OrderByDescending(x => x.Count).Take(num).ToList();
        }
    }
}
