/*
 * Implements article, tag, comment and statistics operations over an IDataProvider passed to the
 * constructor, mostly by building SQL Server text and running it through Query or Execute. The
 * hot-article queries widen a creation-date window step by step until enough rows come back. Reads
 * and comments bump counters with in-place SQL updates. Deletes are soft: each matched row gets
 * IsDelete set and is updated one by one. The comment helpers fetch users in one batch by id and
 * copy the nickname or portrait onto the results.
 */
using MyWeb.Models;
using MyWeb.Models.Database;
using SimpleSql;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;

namespace MyWeb.Service.MSSql
{
    public class ArticleService : IArticleService
    {
        private readonly IDataProvider _database;

        public ArticleService(IDataProvider db)
        {
            _database = db;
        }

        /// <summary>
        /// Joins every non-null tags column into one comma list, splits it, and counts each word
        /// with a linear, case-sensitive search, so the order follows first appearance. Example:
        /// rows "a,b" and "b" give a=1 and b=2. Empty pieces from doubled commas or empty rows are
        /// counted as a tag with an empty word.
        /// </summary>
        public IEnumerable<Tag> QueryTags()
        {
            var sql = "select tags from articles where tags is not null";
            var tags = _database.Query<string>(sql);
            List<Tag> tagList = new List<Tag>();
            if (tags.Any())
            {
                StringBuilder sb = new StringBuilder();
                foreach (var tag in tags)
                {
                    sb.AppendFormat(",{0}", tag);
                }
                // Trim removes the comma that was prefixed to the first row.
                var tagsList = sb.ToString().Trim(',').Split(',');
                if (tagsList.Any())
                {
                    foreach (var tag in tagsList)
                    {
                        var tempTag = tagList.FirstOrDefault(x => x.Word == tag);
                        if (tempTag == null)
                            tagList.Add(new Tag() { Word = tag, Count = 1 });
                        else
                            tempTag.Count += 1;
                    }
                }
            }

            return tagList;
        }

        /// <summary>
        /// 最热文章
        /// </summary>
        /// <param name="topNum"></param>
        /// <returns></returns>
        public IEnumerable<Article> QueryHotArticles(int topNum)
        {
            // Asks for the topNum most-read published, non-deleted articles created in the last 45
            // days. If fewer come back, it retries with 90 days, then with no date filter. topNum
            // is an int and is spliced straight into the SQL text.
            var where = $" and createtime >= @dateFrom ";
            var articles = _database.Query<Article>($"select top {topNum} * from articles where status=@status and isdelete = 0 {where} order by readquantity desc", new { status = EnumArticleStatus.PUBLISHED, dateFrom = DateTime.Now.Date.AddDays(-45) });
            if (articles.Count() < topNum)//如果文科不足topNum则继续查询
            {
                articles = _database.Query<Article>($"select top {topNum} * from articles where status=@status and isdelete = 0 {where} order by readquantity desc", new { status = EnumArticleStatus.PUBLISHED, dateFrom = DateTime.Now.Date.AddDays(-90) });
                if (articles.Count() < topNum)//如果文科不足topNum则继续查询
                {
                    // Inserting string.Empty drops the date clause, so this last attempt ranks
                    // every published article.
                    articles = _database.Query<Article>($"select top {topNum} * from articles where status=@status and isdelete = 0 {string.Empty} order by readquantity desc", new { status = EnumArticleStatus.PUBLISHED });
                }
            }
            return articles;
        }

        /// <summary>
        /// 热门图片文章
        /// </summary>
        /// <param name="topNum"></param>
        /// <returns></returns>
        public IEnumerable<Article> QueryHotCoverImgArticles(int topNum)
        {
            // Uses the same widening steps as QueryHotArticles but with 90 days, then 180, then no
            // limit, and only for rows with a non-empty coverimg. The result is ordered by
            // newid(), so the picks are random, not ranked by read count.
            var where = $" and createtime>=@dateFrom ";
            var articles = _database.Query<Article>($"select top {topNum} * from articles where coverimg is not null and coverimg <>'' {where} and status=@status and isdelete = 0 order by newid() desc", new { status = EnumArticleStatus.PUBLISHED, dateFrom = DateTime.Now.Date.AddDays(-90) });
            if (articles.Count() < topNum)//如果文科不足topNum则继续查询
            {
                articles = _database.Query<Article>($"select top {topNum} * from articles where coverimg is not null and coverimg <>'' {where} and status=@status and isdelete = 0 order by newid() desc", new { status = EnumArticleStatus.PUBLISHED, dateFrom = DateTime.Now.Date.AddDays(-180) });
                if (articles.Count() < topNum)//如果文科不足topNum则继续查询
                {
                    articles = _database.Query<Article>($"select top {topNum} * from articles where coverimg is not null and coverimg <>'' {string.Empty} and status=@status and isdelete = 0 order by newid() desc", new { status = EnumArticleStatus.PUBLISHED });
                }
            }
            return articles;
        }

        /// <summary>
        /// 随机图片文章
        /// </summary>
        /// <param name="topNum"></param>
        /// <returns></returns>
        public IEnumerable<Article> QueryRandomCoverImgArticles(int topNum)
        {
            // Picks random published articles with a cover image, with no date window.
            return _database.Query<Article>($"select top {topNum} * from articles where coverimg is not null and coverimg <>'' and status=@status and isdelete = 0 order by newid()", new { status = EnumArticleStatus.PUBLISHED });
        }

        /// <summary>
        /// 查询评论昵称
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public IEnumerable<Comment> PagedQuery(CommentQuery query)
        {
            // After paging, all users referenced by UserId are loaded in one QueryByIds call. A
            // found user's Nickname overwrites the comment's own; comments with no match keep
            // theirs.
            var comments = _database.PagedQuery<Comment>(query);
            if (comments.Any(x => x.UserId.HasValue))
            {
                var users = _database.QueryByIds<User>(comments.Where(x => x.UserId.HasValue).Select(x => x.UserId).ToArray());
                if (users.Any())
                {
                    foreach (var item in comments)
                    {
                        var user = users.FirstOrDefault(x => x.Id == item.UserId);
                        if (user != null)
                        {
                            item.Nickname = user.Nickname;
                        }
                    }
                }
            }

            return comments;
        }

        /// <summary>
        /// 标签超链
        /// </summary>
        /// <param name="tags"></param>
        /// <returns></returns>
        public string TagsHtml(string tags)
        {
            // Emits one anchor per comma-separated tag, URL-encoding it for the query string and
            // HTML-encoding it for the text, with a space after each. Example: "c#,web" gives
            // wd=c%23 and wd=web. Null or whitespace input returns an empty string.
            if (!String.IsNullOrWhiteSpace(tags))
            {
                StringBuilder htmlbuilder = new StringBuilder();
                string[] split = tags.Split(',');
                foreach (string key in split)
                {
                    htmlbuilder.AppendFormat("<a href=\"/Articles/Tags?wd={0}\">{1}</a> ", HttpUtility.UrlEncode(key), HttpUtility.HtmlEncode(key));
                }

                return htmlbuilder.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// 阅读量
        /// </summary>
        /// <param name="articleId"></param>
        public void Read(int articleId)
        {
            // Increments the article's readquantity, then today's ARTICLE_READ row in
            // articlestats. Any exception is caught and discarded, so callers never see a counting
            // failure.
            try
            {
                _database.Execute($"update articles set readquantity = readquantity+1,lastmodifytime=getdate() where id=@id", new { id = articleId });
                // Execute returns the number of affected rows, so zero means today's stats row
                // does not exist yet and is inserted with quantity 1.
                if (_database.Execute($"update articlestats set quantity=quantity+1 where date=@date and type=@type", new { date = DateTime.Now.Date, type = EnumArticleStatType.ARTICLE_READ }) == 0)
                {
                    _database.Execute($"insert into articlestats(date,type,quantity) values(@date,@type,@quantity)", new { date = DateTime.Now.Date, type = EnumArticleStatType.ARTICLE_READ, quantity = 1 });
                }
            }
            catch
            {
                //忽略错误
            }
        }

        /// <summary>
        /// 评论计数
        /// </summary>
        /// <param name="articleId"></param>
        public void Comment(int articleId)
        {
            // Adds one to commentquantity and touches lastmodifytime; unlike CountCommentQuantity,
            // it does not recount from the comments table.
            _database.Execute($"update articles set commentquantity = commentquantity+1,lastmodifytime=getdate() where id=@id", new { id = articleId });
        }

        public IEnumerable<DateQuantityStat> CommentDateCreateStats(DateTime timeFrom, DateTime timeTo)
        {
            // Groups comments by the date part of CreateTime using CONVERT style 23 (yyyy-mm-dd);
            // both bounds are inclusive.
            return _database.Query<DateQuantityStat>("Select CONVERT(varchar(100), CreateTime, 23) as Date,count(1) as Quantity from comments where CreateTime>=@timeFrom and CreateTime<=@timeTo group by CONVERT(varchar(100), CreateTime, 23)", new { timeFrom = timeFrom, timeTo = timeTo });
        }

        public IEnumerable<CategoryQuantityStat> CategoryQuantityStats()
        {
            // Counts articles per CategoryId with no IsDelete filter, then joins the category
            // names; categories with no articles do not appear.
            return _database.Query<CategoryQuantityStat>("select t2.name as category,t1.quantity from (select categoryid,count(1) as quantity from articles group by CategoryId) t1 inner join Categories t2 on t1.CategoryId=t2.id");
        }

        /// <summary>
        /// Each matched article gets IsDelete = true and is written back with its own Update call;
        /// nothing happens when nothing matches.
        /// </summary>
        public void Delete(ArticleQuery query)
        {
            var articles = _database.Query<Article>(query);
            if (articles.Any())
            {
                foreach (var article in articles)
                {
                    article.IsDelete = true;
                    _database.Update<Article>(article);
                }
            }
        }

        /// <summary>
        /// This is the same soft delete as for articles, applied to comments.
        /// </summary>
        public void Delete(CommentQuery query)
        {
            var data = _database.Query<Comment>(query);
            if (data.Any())
            {
                foreach (var item in data)
                {
                    item.IsDelete = true;
                    _database.Update<Comment>(item);
                }
            }
        }

        /// <summary>
        /// This is the same soft delete, applied to categories.
        /// </summary>
        public void Delete(CategoryQuery query)
        {
            var categories = _database.Query<Category>(query);
            if (categories.Any())
            {
                foreach (var item in categories)
                {
                    item.IsDelete = true;
                    _database.Update<Category>(item);
                }
            }
        }

        /// <summary>
        /// 计算评论数量
        /// </summary>
        /// <param name="id"></param>
        public void CountCommentQuantity(int id)
        {
            // Sets commentquantity to the exact count of non-deleted comments for the article,
            // replacing whatever Comment's increments produced.
            _database.Execute("update articles set commentquantity = (select count(1) from comments where articleid=@id and isdelete=0) where id=@id", new { id = id });
        }

        /// <summary>
        /// 查询相关文章
        /// </summary>
        /// <param name="article"></param>
        /// <returns></returns>
        public List<Article> QueryRelatedArticles(Article article, int? take = 10)
        {
            // Collects related articles in two steps. First, up to take random published,
            // non-deleted articles whose tags contain any of this article's tags are chosen,
            // excluding the article itself. Then, if fewer than take were found, the rest is
            // filled with random published articles.
            List<Article> articles = new List<Article>();
            string format = "select top {0} * from articles where id not in ({1}) and IsDelete=0 and status = {2}";
            string sql = string.Empty;
            if (!string.IsNullOrWhiteSpace(article.Tags))
            {
                var parameterTags = article.Tags.Split(',');
                var parameters = new List<SqlParameter>();
                string tagsWhere = string.Empty;
                for (int i = 0; i < parameterTags.Length; i++)
                {
                    var p = $"@p{i}";
                    // Each tag becomes its own LIKE parameter with surrounding wildcards, so
                    // substrings also match: tag "c" matches "css".
                    var t = "%" + parameterTags[i] + "%";
                    parameters.Add(new SqlParameter(p, t));
                    tagsWhere += (i == 0 ? string.Empty : "or ") + $"tags like {p} ";
                }
                sql = format + $" and ({tagsWhere})";
                sql += " order by newid()";
                // string.Format fills {0} to {2} only after the tag clause is appended; the tag
                // values stay SQL parameters.
                sql = string.Format(sql, take, article.Id, (int)EnumArticleStatus.PUBLISHED);
                var articlesByTagsResult = _database.Query<Article>(sql, parameters);
                articles.AddRange(articlesByTagsResult);
            }

            int num = articles.Count();
            // A null take makes this comparison false, so no fill query runs.
            if (num < take)
            {
                var ids = articles.Select(x => x.Id).ToList();
                ids.Add(article.Id);
                sql = format + $" order by newid() desc";
                // The fill query asks only for the shortfall and excludes both chosen and current
                // ids. Example: take 10 with 3 tag matches runs top 7 with "a,b,c,self".
                sql = string.Format(sql, take - num, string.Join(",", ids.ToArray()), (int)EnumArticleStatus.PUBLISHED);
                var articlesResult = _database.Query<Article>(sql);
                articles.AddRange(articlesResult);
            }

            return articles;
        }

        public List<CommentView> GetCommentViews(IEnumerable<Comment> comments)
        {
            // Maps each comment to a CommentView, keeping its own nickname unless a matching user
            // is found; then that user's Nickname and Portrait replace it. Users are fetched once
            // for all UserIds, and an empty input returns an empty list with no database call.
            List<CommentView> result = new List<CommentView>();
            if (comments.Any())
            {
                var users = new List<User>();
                var userIds = comments.Where(x => x.UserId.HasValue).Select(x => x.UserId).ToArray();
                if (userIds.Any())
                {
                    users = _database.QueryByIds<User>(userIds);
                }
                foreach (var comment in comments)
                {
                    CommentView commentView = new CommentView
                    {
                        ArticleId = comment.ArticleId,
                        CContent = comment.CContent,
                        CreateTime = comment.CreateTime,
                        Nickname = comment.Nickname,
                    };
                    if (comment.UserId.HasValue)
                    {
                        var user = users.FirstOrDefault(x => x.Id == comment.UserId);
                        if (user != null)
                        {
                            commentView.Nickname = user.Nickname;
                            commentView.Portrait = user.Portrait;
                        }
                    }
                    result.Add(commentView);
                }
            }

            return result;
        }
    }
}
