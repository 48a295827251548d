/*
 * Post maintenance and read queries run straight against the injected IDataProvider with SQL text.
 * Counters are recalculated or incremented in place, and per-forum statistics and hot or related
 * post lists are built from several separate queries. Deletes go through query objects.
 */
using MyWeb.Models;
using MyWeb.Models.Database;
using SimpleSql;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace MyWeb.Service.MSSql
{
    public class PostService : IPostService
    {
        private readonly IDataProvider _database;
        public PostService(IDataProvider db)
        {
            _database = db;
        }

        public void CountCommentQuantity(int id)
        {
            // Recomputes the counter from non-deleted comments instead of incrementing it, so it
            // stays correct after comments are deleted.
            _database.Execute("update posts set commentquantity =(select count(1) from postcomments where postid=@id and isdelete=0) where id=@id",
            new { id }
            );
        }

        public void Delete(PostQuery query)
        {
            _database.Delete<Post>(query);
        }

        public void Delete(PostCommentQuery query)
        {
            _database.Delete<PostComment>(query);
        }

        public IEnumerable<ForumStat> ForumStats(params int[] ids)
        {
            var list = new List<ForumStat>();
            // Null ids yields an empty list. Each id costs three scalar queries that count only
            // enabled, non-deleted posts.
            if (ids != null)
            {
                foreach (var id in ids)
                {
                    var item = new ForumStat() { Id = id };
                    item.PostQuantity = _database.ExecuteScalar<int>("select count(1) from posts where forumid=@id and isdelete=0 and isenable=1",
                    new { id });

                    // SUM returns NULL when the forum has no matching posts, so the value is read
                    // as nullable and falls back to 0.
                    item.CommentQuantity = _database.ExecuteScalar<int?>("select sum(commentquantity) from posts where forumid=@id and isdelete=0 and isenable=1",
                    new { id }).GetValueOrDefault();

                    // A day difference of 0 keeps only posts created on the database server's
                    // current calendar day.
                    item.TodayPostQuantity = _database.ExecuteScalar<int>("select count(1) from posts where forumid=@id and datediff(dd,createtime,getdate())=0 and isdelete=0 and isenable=1",
                    new { id });

                    list.Add(item);
                }

            }
            return list;
        }

        /// <summary>
        /// 相关帖子
        /// </summary>
        public List<Post> QueryRelatedPosts(Post post, int? take = 10)
        {
            // Fills up to take posts: first random posts that share any tag, then random posts
            // from the same forum. Both queries exclude the post itself.
            var posts = new List<Post>();

            var sql = "select top {0} * from posts where id not in ({1}) and IsDelete=0 and isEnable=1";
            var whereSql = string.Empty;

            if (!string.IsNullOrWhiteSpace(post.Tags))
            {
                var tags = post.Tags.Split(',');
                var ps = new List<SqlParameter>();
                var subSql = string.Empty;
                // Each tag becomes a parameter @p0, @p1 and so on, wrapped in % wildcards. The
                // LIKE tests are joined with or, so a post matches if its tags contain any one of
                // them.
                for (int i = 0; i < tags.Length; i++)
                {
                    var pname = $"@p{i}";
                    var tag = "%" + tags[i] + "%";
                    ps.Add(new SqlParameter(pname, tag));
                    subSql += $"{(i == 0 ? string.Empty : "or ")}tags like {pname} ";
                }
                whereSql = sql + $" and ({ subSql})";
                whereSql += " order by newid()";
                whereSql = string.Format(whereSql, take, post.Id);
                var tmpPosts = _database.Query<Post>(whereSql, ps);
                posts.AddRange(tmpPosts);
            }



            var cnt = posts.Count();
            // Example: take 10 and 4 tag matches gives a second query for the top 6 in the same
            // forum, excluding those 4 ids and the post's own id so that none repeat.
            if (cnt < take)
            {
                var exceptIds = posts.Select(x => x.Id).ToList();
                exceptIds.Add(post.Id);

                whereSql = sql + $" and ForumId={post.ForumId} order by newid() desc";
                whereSql = string.Format(whereSql, take - cnt, string.Join(",", exceptIds.ToArray()));
                var tmpPosts = _database.Query<Post>(whereSql);
                posts.AddRange(tmpPosts);
            }
            return posts;
        }

        public void Read(int id)
        {
            _database.Execute("update posts set ReadQuantity=ReadQuantity+1,LastModifyTime=getdate() where id=@id",
                new { id });
        }

        public int UserTodayPostCount(int userId)
        {
            return _database.ExecuteScalar<int>("select count(1) from posts where userid=@userId and DATEDIFF(day, CreateTime, getdate())=0", new { userId });
        }

        public IEnumerable<Post> QueryHotPosts(int topNum = 10)
        {
            // A topNum of 1 or less uses a single query over all posts, ranked by read count.
            if (topNum <= 1)
            {
                return _database.Query<Post>($"select top {topNum} * from posts where IsEnable = 1 and isdelete = 0 {string.Empty} order by readquantity desc");
            }
            else
            {
                // Splits the slots between posts from the last 90 days and older ones. For
                // example, 7 gives 3 recent and 4 older. Both queries use the same cutoff at
                // midnight 90 days back, so the two sets do not overlap.
                var recentTopNum = topNum / 2;
                var olderTopNum = topNum - recentTopNum;

                var recentPosts = _database.Query<Post>($"select top {recentTopNum} * from posts where IsEnable = 1 and isdelete = 0 and createtime >= @dateFrom order by readquantity desc", new { dateFrom = DateTime.Now.Date.AddDays(-90) });

                var olderPosts = _database.Query<Post>($"select top {olderTopNum} * from posts where IsEnable = 1 and isdelete = 0 and createtime < @dateTo order by readquantity desc", new { dateTo = DateTime.Now.Date.AddDays(-90) });

                return recentPosts.Union(olderPosts);
            }
        }
    }
}
