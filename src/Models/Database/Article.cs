using System;

namespace MyWeb.Models.Database
{
    /// <summary>
    /// 文章
    /// </summary>
    [SimpleSql.DBTable("Articles")]
    public class Article
    {
        public int? Id { get; set; }

        /// <summary>
        /// 分类Id
        /// </summary>
        public int? CategoryId { get; set; }

        /// <summary>
        /// 作者Id
        /// </summary>
        public int? UserId { get; set; }

        /// <summary>
        /// 标题
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 标签（用,分隔）
        /// </summary>
        public string Tags { get; set; }

        /// <summary>
        /// 封面图
        /// </summary>
        public string CoverImg { get; set; }

        /// <summary>
        /// 内容
        /// </summary>
        public string AContent { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public EnumArticleStatus? Status { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        public int? Sort { get; set; }

        /// <summary>
        /// 是否置顶
        /// </summary>
        public bool? IsTop { get; set; }

        /// <summary>
        /// 阅读量
        /// </summary>
        public int? ReadQuantity { get; set; }

        /// <summary>
        /// 评论量
        /// </summary>
        public int? CommentQuantity { get; set; }

        /// <summary>
        /// 是否删除
        /// </summary>
        public bool? IsDelete { get; set; }

        public DateTime? CreateTime { get; set; }

        public DateTime? LastModifyTime { get; set; }
    }

    /// <summary>
    /// IsDelete starts as false while every other filter starts null; code that wants deleted rows
    /// as well has to reset it.
    /// </summary>
    public class ArticleQuery : SimpleSql.Query
    {
        public int? CategoryId { get; set; }

        public int? UserId { get; set; }

        public EnumArticleStatus? Status { get; set; }

        public string TitleContains { get; set; }

        public string TagsContains { get; set; }

        /// <summary>
        /// CreateTimeTo bounds creation time from above only; there is no lower bound on this
        /// query.
        /// </summary>
        public DateTime? CreateTimeTo { get; set; }

        public bool? IsDelete { get; set; } = false;
    }

    /// <summary>
    /// 文章统计
    /// </summary>
    [SimpleSql.DBTable("ArticleStats")]
    public class ArticleStat
    {
        /// <summary>
        /// Date and Type together name one counter; ARTICLE_READ is the only value defined in
        /// EnumArticleStatType.
        /// </summary>
        public int? Id { get; set; }

        /// <summary>
        /// 日期
        /// </summary>
        public DateTime? Date { get; set; }

        /// <summary>
        /// 统计类型
        /// </summary>
        public EnumArticleStatType? Type { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public int? Quantity { get; set; }
    }

    public class ArticleStatQuery : SimpleSql.Query
    {
        /// <summary>
        /// Range over ArticleStat.Date; each end is nullable and may be left unset.
        /// </summary>
        public DateTime? DateFrom { get; set; }

        public DateTime? DateTo { get; set; }
    }

    /// <summary>
    /// 文章分类
    /// </summary>
    [SimpleSql.DBTable("Categories")]
    public class Category
    {
        public int? Id { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 标签
        /// </summary>
        public string Tags { get; set; }

        /// <summary>
        /// 是否删除
        /// </summary>
        public bool? IsDelete { get; set; }
    }

    public class CategoryQuery : SimpleSql.Query
    {
        public bool? IsDelete { get; set; } = false;
    }

    /// <summary>
    /// 文章评论
    /// </summary>
    [SimpleSql.DBTable("Comments")]
    public class Comment
    {
        /// <summary>
        /// A top-level comment stores TargetCommentId 0, not null, while an anonymous one stores
        /// UserId null; queries must test each accordingly.
        /// </summary>
        public int? Id { get; set; }

        /// <summary>
        /// 文章Id
        /// </summary>
        public int? ArticleId { get; set; }

        /// <summary>
        /// 评论用户Id（匿名为空）
        /// </summary>
        public int? UserId { get; set; }

        /// <summary>
        /// 回复的评论Id（0为直接评论文章）
        /// </summary>
        public int? TargetCommentId { get; set; }

        /// <summary>
        /// 昵称
        /// </summary>
        public string Nickname { get; set; }

        /// <summary>
        /// 内容
        /// </summary>
        public string CContent { get; set; }

        /// <summary>
        /// IP
        /// </summary>
        public string Ip { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public EnumCommentStatus? Status { get; set; }

        /// <summary>
        /// 是否删除
        /// </summary>
        public bool? IsDelete { get; set; }

        public DateTime? CreateTime { get; set; }
    }

    public class CommentQuery : SimpleSql.Query
    {
        public int? ArticleId { get; set; }

        /// <summary>
        /// ArticleIds selects comments for several articles in one query; elements are int? to
        /// match Article.Id.
        /// </summary>
        public int?[] ArticleIds { get; set; }

        public int? UserId { get; set; }

        /// <summary>
        /// Set to 0 to select only top-level comments, per the Comment convention.
        /// </summary>
        public int? TargetCommentId { get; set; }

        public EnumCommentStatus? Status { get; set; }

        public DateTime? CreateTimeTo { get; set; }

        public bool? IsDelete { get; set; } = false;
    }
}
