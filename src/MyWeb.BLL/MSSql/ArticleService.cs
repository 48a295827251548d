/*
 * Article reads and writes run through one injected IDataProvider. Most methods just pass a query
 * object or SQL text to it, but tag counting, the hot-article fallbacks, comment nickname filling
 * and the nested reply HTML are computed here in memory. Read and Comment bump counters on the
 * articles table, and Read also keeps one row per day in articlestats. The provider is the only
 * state, so the methods can be called in any order.
 */
using Common;
using MyWeb.DAL;
using MyWeb.Models;
using MyWeb.Models.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;

namespace MyWeb.BLL.MSSql
{
    public class ArticleService : IArticleService
    {
        private readonly IDataProvider _database;
        public ArticleService(IDataProvider db)
        {
            _database = db;
        }

        public IEnumerable<Article> Query(ArticleQuery query)
        {
            return _database.Query<Article>(query);
        }

        public IEnumerable<ArticleStat> Query(ArticleStatQuery query)
        {
            return _database.Query<ArticleStat>(query);
        }

        /// <summary>
        /// 获取文章所使用的所有TAG
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Tag> QueryTags()
        {
            // Only non-null tag columns are read, and each row is treated as a comma-separated
            // list of words.
            var sql = "select tags from articles where tags is not null";
            string[] tagStringArray = _database.Query<string>(sql);
            List<Tag> tagArray = new List<Tag>();
            if (tagStringArray.Any())
            {
                StringBuilder updateTagStr = new StringBuilder();
                foreach (var tags in tagStringArray)
                {
                    // Each row gets a leading comma, so trimming the outer commas and splitting
                    // once yields every word. For example, rows "a,b" and "b" give ",a,b,b" and
                    // then [a, b, b]. Empty entries between commas, as from rows "a," and "b",
                    // stay as empty words.
                    updateTagStr.AppendFormat(",{0}", tags);
                }
                string[] tagWords = updateTagStr.ToString().Trim(',').Split(',');
                if (tagWords.Any())
                {
                    foreach (var tag in tagWords)
                    {
                        // Matching is exact and case-sensitive, using a linear search. [a, b, b]
                        // ends as a=1, b=2, listed in the order of first appearance.
                        var tagObj = tagArray.FirstOrDefault(x => x.Word == tag);
                        if (tagObj == null)
                        {
                            tagArray.Add(new Tag { Word = tag, Count = 1 });
                        }
                        else
                        {
                            tagObj.Count++;
                        }
                    }
                }
            }
            return tagArray;
        }

        public IEnumerable<Article> QueryHotArticles(int topNum)
        {
            string where = " where createtime >= @dateFrom ";
            // Up to three queries run with the same top-N order by readquantity: the last 45 days,
            // then 90 days, then all time. Each runs only when the one before returned fewer than
            // topNum rows. With topNum 10, 6 articles in 45 days and 12 in 90, the top 10 of the
            // 90-day set are returned.
            var articles = _database.Query<Article>(string.Format("select top {0} * from articles {1} order by readquantity desc", topNum, where), new { dateFrom = DateTime.Now.Date.AddDays(-45) });
            if (articles.Count() < topNum)
            {
                articles = _database.Query<Article>(string.Format("select top {0} * from articles {1} order by readquantity desc", topNum, where), new { dateFrom = DateTime.Now.Date.AddDays(-90) });
                if (articles.Count() < topNum)
                {
                    // The date filter is spliced into the SQL text while the date itself is a
                    // parameter; passing string.Empty here drops the date limit altogether.
                    articles = _database.Query<Article>(string.Format("select top {0} * from articles {1} order by readquantity desc", topNum, string.Empty));
                }
            }
            return articles;
        }

        public IEnumerable<Article> QueryHotCoverImgArticles(int topNum)
        {
            string where = " and createtime>=@dateFrom ";
            // This follows the same widening pattern with 90 days, 180 days and then no limit, but
            // only for articles with a non-empty coverimg. Ordering by newid() picks a random
            // subset, not the most-read ones.
            var articles = _database.Query<Article>(string.Format("select top {0} * from articles where coverimg is not null and coverimg <>'' {1} order by newid() desc", topNum, where), new { dateFrom = DateTime.Now.Date.AddDays(-90) });
            if (articles.Count() < topNum)
            {
                articles = _database.Query<Article>(string.Format("select top {0} * from articles where coverimg is not null and coverimg <>'' {1} order by newid() desc", topNum, where), new { dateFrom = DateTime.Now.Date.AddDays(-180) });
                if (articles.Count() < topNum)
                {
                    articles = _database.Query<Article>(string.Format("select top {0} * from articles where coverimg is not null and coverimg <>'' {1} order by newid() desc", topNum, string.Empty));
                }
            }
            return articles;
        }

        public IEnumerable<Article> QueryRandomCoverImgArticles(int topNum)
        {
            // A random sample of up to topNum articles with a cover image, with no date window.
            string sql = string.Format("select top {0} * from articles where coverimg is not null and coverimg <>'' order by newid()", topNum);
            return _database.Query<Article>(sql);
        }
        #region Category操作相关
        public IEnumerable<Category> Query(CategoryQuery query)
        {
            return _database.Query<Category>(query);
        }
        #endregion

        #region Comment操作相关
        public IEnumerable<Comment> Query(CommentQuery query)
        {
            var comments = _database.Query<Comment>(query);
            // Users are fetched only when some comment has a UserId, in one batch with PageSize
            // Int32.MaxValue so paging cannot cut the list. A comment whose user is found gets
            // that user's Nickname; any other comment keeps the Nickname it already had.
            if (comments.Any(x => x.UserId.HasValue))
            {
                var users = _database.Query<User>(new UserQuery { Ids = comments.Where(x => x.UserId.HasValue).Select(x => x.UserId).ToArray(), PageSize = Int32.MaxValue });
                if (users.Any())
                {
                    foreach (var item in comments)
                    {
                        var u = users.FirstOrDefault(x => x.Id == item.UserId);
                        if (u != null)
                        {
                            item.Nickname = u.Nickname;
                        }
                    }
                }
            }

            return comments;
        }

        /// <summary>
        /// Entry point for the reply tree under parentComment. The recursive helper appends to a
        /// single StringBuilder, and an empty string means there are no replies.
        /// </summary>
        public string ChildCommentHtml(IEnumerable<Comment> comments, Comment parentComment)
        {
            StringBuilder html = new StringBuilder();
            ChildComment(comments, parentComment, html);
            return html.ToString();
        }

        private void ChildComment(IEnumerable<Comment> comments, Comment parentComment, StringBuilder html)
        {
            // Children are the comments whose TargetCommentId equals the parent's Id, so
            // parentComment.Id must have a value. Each level with replies becomes a nested ul, and
            // a level with none emits nothing.
            var array = comments.Where(x => x.TargetCommentId == parentComment.Id.Value);
            if (array.Any())
            {
                html.Append("<ul>");
                foreach (var item in array)
                {
                    html.Append("<li>");
                    // Both nicknames and the content are HTML-encoded, the Id fills both the
                    // element id and the reply call, and CreateTime must have a value. The item's
                    // own replies are rendered inside its li before the li is closed.
                    html.AppendFormat("<span>{0}</span> 回复 <span>{1}</span>：{2}<div class=\"comment-list-dateinfo\" id=\"comment-list-dateinfo-{3}\"><a href=\"javascript:reply({3});\">回复</a> <time>{4}</time></div>",
                        HttpUtility.HtmlEncode(item.Nickname), HttpUtility.HtmlEncode(parentComment.Nickname), HttpUtility.HtmlEncode(item.CContent), item.Id, item.CreateTime.Value.ToString("yyyy-MM-dd HH:mm:ss"));
                    ChildComment(comments, item, html);
                    html.Append("</li>");
                }
                html.Append("</ul>");
            }
        }
        #endregion

        #region Tag操作相关
        public string TagsHtml(string tags)
        {
            if (!string.IsNullOrWhiteSpace(tags))
            {
                StringBuilder html = new StringBuilder();
                foreach (var item in tags.Split(','))
                {
                    // The tag is URL-encoded in the wd query value, and each link is followed by a
                    // space. Null or whitespace input returns an empty string.
                    html.AppendFormat("<a href=\"/Articles/Tags?wd={0}\">{1}</a> ", System.Web.HttpUtility.UrlEncode(item), item);
                }

                return html.ToString();
            }
            return string.Empty;
        }
        #endregion

        public void Read(int articleId)
        {
            try
            {
                // The article's read count is raised first, then today's 访问量 row in articlestats.
                // Any exception from these statements is caught and dropped, so Read never throws
                // to its caller.
                _database.Execute("update articles set readquantity = readquantity+1,lastmodifytime=getdate() where id=@id", new { id = articleId });
                // Update-then-insert: zero affected rows means today's date has no row of this
                // type yet, so one is inserted with quantity 1.
                if (_database.Execute("update articlestats set quantity=quantity+1 where date=@date and type=@type", new { date = DateTime.Now.Date, type = EnumArticleStatType.访问量 }) == 0)
                {
                    _database.Execute("insert into articlestats(date,type,quantity) values(@date,@type,@quantity)", new { date = DateTime.Now.Date, type = EnumArticleStatType.访问量, quantity = 1 });
                }
            }
            catch { }
        }

        public void Comment(int articleId)
        {
            // Only increments the counter; CountCommentQuantity replaces it with a count taken
            // from the comments table.
            _database.Execute("update articles set commentquantity = commentquantity+1,lastmodifytime=getdate() where id=@id", new { id = articleId });
        }
        public IEnumerable<DateQuantityStat> CommentDateCreateStats(DateTime timeFrom, DateTime timeTo)
        {
            // CONVERT style 23 turns CreateTime into yyyy-mm-dd text, so the grouping gives one
            // row per calendar day. Both bounds are inclusive, and days without comments give no
            // row.
            return _database.Query<DateQuantityStat>("Select CONVERT(varchar(100), CreateTime, 23) as Date,count(1) as Quantity from comments where CreateTime>=@timeFrom and CreateTime<=@timeTo group by CONVERT(varchar(100), CreateTime, 23)"
                , new { timeFrom = timeFrom, timeTo = timeTo });
        }

        public IEnumerable<CategoryQuantityStat> CategoryQuantityStats()
        {
            // Because of the inner join, categories with no articles are left out, and so are
            // articles whose CategoryId matches no category.
            return _database.Query<CategoryQuantityStat>("select t2.name as category,t1.quantity from (select categoryid,count(1) as quantity from articles group by CategoryId) t1 inner join Categories t2 on t1.CategoryId=t2.id");
        }

        public void Delete(ArticleQuery query)
        {
            _database.Delete<Article>(query);
        }
        public void Delete(CommentQuery query)
        {
            _database.Delete<Comment>(query);
        }

        public void Delete(CategoryQuery query)
        {
            _database.Delete<Category>(query);
        }

        public void CountCommentQuantity(int id)
        {
            // Sets commentquantity to the actual number of comment rows for the article, whatever
            // value Comment's increments had reached.
            _database.Execute("update articles set commentquantity = (select count(1) from comments where articleid=@id) where id=@id", new { id = id });
        }
    }
}
