/*
 * Contract for cached hot posts, ten by default; PostCacheService implements it.
 */
using MyWeb.Models.Database;
using System.Collections.Generic;

namespace MyWeb.Service
{
    public interface IPostCacheService
    {
        List<Post> QueryHotPosts(int topNum = 10);
    }
}
