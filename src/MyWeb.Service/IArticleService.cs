using MyWeb.Models;
using MyWeb.Models.Database;
using SimpleSql;
using System;
using System.Collections.Generic;

namespace MyWeb.Service
{
    /// <summary>
    /// Article reads, counters, stats and deletes; PagedQuery, Delete(CommentQuery) and
    /// GetCommentViews work on comments, not articles.
    /// </summary>
    public interface IArticleService
    {
        /// <summary>
        /// 查询热点文章列表
        /// </summary>
        /// <returns></returns>
        IEnumerable<Article> QueryHotArticles(int topNum);

        /// <summary>
        /// 查询热点图片封面的前台文章列表
        /// </summary>
        /// <returns></returns>
        IEnumerable<Article> QueryHotCoverImgArticles(int topNum);

        /// <summary>
        /// 查询封面图片的前台文章列表
        /// </summary>
        /// <returns></returns>
        IEnumerable<Article> QueryRandomCoverImgArticles(int topNum);

        /// <summary>
        /// 查询tag
        /// </summary>
        /// <returns></returns>
        IEnumerable<Tag> QueryTags();

        /// <summary>
        /// 分页查询评论
        /// </summary>
        IEnumerable<Comment> PagedQuery(CommentQuery query);

        /// <summary>
        /// 处理标签字符串（用|分隔）
        /// </summary>
        string TagsHtml(string tags);

        /// <summary>
        /// 阅读
        /// </summary>
        /// <param name="articleId"></param>
        void Read(int articleId);

        /// <summary>
        /// 评论
        /// </summary>
        /// <param name="articleId"></param>
        void Comment(int articleId);

        /// <summary>
        /// 查询评论的创建时间统计
        /// </summary>
        IEnumerable<DateQuantityStat> CommentDateCreateStats(DateTime timeFrom, DateTime timeTo);

        /// <summary>
        /// 查询文章分类统计
        /// </summary>
        IEnumerable<CategoryQuantityStat> CategoryQuantityStats();

        /// <summary>
        /// 文章删除
        /// </summary>
        void Delete(ArticleQuery query);

        /// <summary>
        /// 评论删除
        /// </summary>
        void Delete(CommentQuery query);

        /// <summary>
        /// The Delete overload is picked by query type: articles, comments or categories.
        /// </summary>
        void Delete(CategoryQuery query);

        void CountCommentQuantity(int id);

        /// <summary>
        /// 查询相关的文章
        /// </summary>
        List<Article> QueryRelatedArticles(Article article, int? take = 10);

        /// <summary>
        /// 查询评论并转换为评论视图对象
        /// </summary>
        List<CommentView> GetCommentViews(IEnumerable<Comment> comments);
    }
}
