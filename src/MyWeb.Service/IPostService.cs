/*
 * Contract for forum post operations: deleting posts and post comments by query, recording reads,
 * recounting comments, forum statistics, related and hot posts, and a user's post count for today.
 */
using MyWeb.Models;
using MyWeb.Models.Database;
using SimpleSql;
using System.Collections.Generic;

namespace MyWeb.Service
{
    public interface IPostService
    {
        void Delete(PostQuery query);

        void Delete(PostCommentQuery query);

        void Read(int id);

        void CountCommentQuantity(int id);

        IEnumerable<ForumStat> ForumStats(params int[] ids);

        /// <summary>
        /// 查询相关的帖子
        /// </summary>
        List<Post> QueryRelatedPosts(Post post, int? take = 10);

        int UserTodayPostCount(int userId);

        /// <summary>
        /// 查询热点帖子列表
        /// </summary>
        /// <returns></returns>
        IEnumerable<Post> QueryHotPosts(int topNum = 10);
    }
}
