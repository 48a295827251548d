/*
 * Declares the article-side service contract. Query is overloaded, and the query object's type
 * selects the result: articles, article stats, categories or comments. Alongside it sit hot,
 * random and cover-image article lists, two HTML-string builders, per-article read and comment
 * hooks taking an id, date-range and category statistics, and deletes keyed by the same query
 * types.
 */
using MyWeb.Models;
using MyWeb.Models.Database;
using System;
using System.Collections.Generic;

namespace MyWeb.BLL
{
    public interface IArticleService
    {
        IEnumerable<Article> Query(ArticleQuery query);
        IEnumerable<ArticleStat> Query(ArticleStatQuery query);
        IEnumerable<Article> QueryHotArticles(int topNum);
        IEnumerable<Article> QueryHotCoverImgArticles(int topNum);
        IEnumerable<Article> QueryRandomCoverImgArticles(int topNum);
        IEnumerable<Category> Query(CategoryQuery query);
        IEnumerable<Tag> QueryTags();
        IEnumerable<Comment> Query(CommentQuery query);
        /// <summary>
        /// Returns one HTML string built from the full comment collection, with a parent comment as
        /// the second argument.
        /// </summary>
        string ChildCommentHtml(IEnumerable<Comment> comments, Comment parentComment);
        string TagsHtml(string tags);
        void Read(int articleId);
        void Comment(int articleId);
        /// <summary>
        /// Both bounds are DateTime values, and one DateQuantityStat sequence covers the span
        /// between them.
        /// </summary>
        IEnumerable<DateQuantityStat> CommentDateCreateStats(DateTime timeFrom, DateTime timeTo);
        IEnumerable<CategoryQuantityStat> CategoryQuantityStats();
        void Delete(ArticleQuery query);
        void Delete(CommentQuery query);
        void Delete(CategoryQuery query);
        void CountCommentQuantity(int id);
    }
}
