/*
 * Shapes the results of aggregate queries: site totals, per-forum post and reply counts, per-date
 * and per-category quantities, tag word counts, and comment rows combined with the commenter's
 * nickname and portrait. Every count is nullable except Tag.Count, which is a plain int and so
 * defaults to zero.
 */
using System;

namespace MyWeb.Models
{
    /// <summary>
    /// 后台首页统计
    /// </summary>
    public class TotalInfo
    {
        public int? TodayLoginCount { get; set; }

        public int? TodayRegisterCount { get; set; }

        public int? TotalUserCount { get; set; }

        public int? TotalArticleCount { get; set; }

        public int? TotalCommentCount { get; set; }

        public int? TotalPostCount { get; set; }

        public int? TotalPostCommentCount { get; set; }
    }

    /// <summary>
    /// 板块统计
    /// </summary>
    public class ForumStat
    {
        /// <summary>
        /// 板块Id
        /// </summary>
        public int? Id { get; set; }

        /// <summary>
        /// 主题数
        /// </summary>
        public int? PostQuantity { get; set; }

        /// <summary>
        /// 回复数
        /// </summary>
        public int? CommentQuantity { get; set; }

        /// <summary>
        /// 今日主题数
        /// </summary>
        public int? TodayPostQuantity { get; set; }
    }

    /// <summary>
    /// 按日期的数量统计
    /// </summary>
    public class DateQuantityStat
    {
        public DateTime? Date { get; set; }

        public int? Quantity { get; set; }
    }

    /// <summary>
    /// 按分类的文章数量统计
    /// </summary>
    public class CategoryQuantityStat
    {
        /// <summary>
        /// 分类名称
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Rows are keyed by category name rather than by Id, so two categories with the same name
        /// cannot be told apart here.
        /// </summary>
        public int? Quantity { get; set; }
    }

    /// <summary>
    /// 标签
    /// </summary>
    public class Tag
    {
        public string Word { get; set; }

        public int Count { get; set; }
    }

    /// <summary>
    /// 评论视图
    /// </summary>
    public class CommentView
    {
        /// <summary>
        /// Portrait is a User field, not a Comment field, so filling this view needs the
        /// commenter's User record as well as the Comment row.
        /// </summary>
        public int? ArticleId { get; set; }

        public string CContent { get; set; }

        public DateTime? CreateTime { get; set; }

        public string Nickname { get; set; }

        /// <summary>
        /// 头像
        /// </summary>
        public string Portrait { get; set; }
    }
}
