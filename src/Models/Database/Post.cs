using System;

namespace MyWeb.Models.Database
{
    /// <summary>
    /// 论坛板块
    /// </summary>
    [SimpleSql.DBTable("Forums")]
    public class Forum
    {
        /// <summary>
        /// Forums carry both IsEnable and IsDelete: a disabled forum still exists, a deleted one is
        /// soft-removed.
        /// </summary>
        public int? Id { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 图标
        /// </summary>
        public string Icon { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 标签
        /// </summary>
        public string Tags { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        public int? Sort { get; set; }

        /// <summary>
        /// 是否可用
        /// </summary>
        public bool? IsEnable { get; set; }

        /// <summary>
        /// 是否删除
        /// </summary>
        public bool? IsDelete { get; set; }
    }

    public class ForumQuery : SimpleSql.Query
    {
        public bool? IsEnable { get; set; }

        public bool? IsDelete { get; set; } = false;
    }

    /// <summary>
    /// 版主
    /// </summary>
    [SimpleSql.DBTable("ForumManagers")]
    public class ForumManager
    {
        /// <summary>
        /// One row per forum and moderator; Sort orders moderators within a forum, and CreateUserId
        /// records who assigned them.
        /// </summary>
        public int? Id { get; set; }

        /// <summary>
        /// 板块Id
        /// </summary>
        public int? ForumId { get; set; }

        /// <summary>
        /// 版主用户Id
        /// </summary>
        public int? UserId { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        public int? Sort { get; set; }

        /// <summary>
        /// 创建人Id
        /// </summary>
        public int? CreateUserId { get; set; }

        public DateTime? LastModifyTime { get; set; }
    }

    public class ForumManagerQuery : SimpleSql.Query
    {
        /// <summary>
        /// Fetches all moderators of one forum; order them by Sort.
        /// </summary>
        public int? ForumId { get; set; }
    }

    /// <summary>
    /// 帖子
    /// </summary>
    [SimpleSql.DBTable("Posts")]
    public class Post
    {
        /// <summary>
        /// CommentQuantity, LastUserId and LastCreateTime restate facts about PostComments and must
        /// change whenever a reply is added or removed.
        /// </summary>
        public int? Id { get; set; }

        /// <summary>
        /// 板块Id
        /// </summary>
        public int? ForumId { get; set; }

        /// <summary>
        /// 发帖用户Id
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
        /// 内容
        /// </summary>
        public string PContent { get; set; }

        /// <summary>
        /// 是否置顶
        /// </summary>
        public bool? IsTop { get; set; }

        /// <summary>
        /// 是否可用
        /// </summary>
        public bool? IsEnable { get; set; }

        /// <summary>
        /// 是否删除
        /// </summary>
        public bool? IsDelete { get; set; }

        /// <summary>
        /// 阅读量
        /// </summary>
        public int? ReadQuantity { get; set; }

        /// <summary>
        /// 回复量
        /// </summary>
        public int? CommentQuantity { get; set; }

        /// <summary>
        /// 最后回复用户Id
        /// </summary>
        public int? LastUserId { get; set; }

        /// <summary>
        /// 最后回复时间
        /// </summary>
        public DateTime? LastCreateTime { get; set; }

        /// <summary>
        /// LastCreateTime tracks the latest reply while LastModifyTime tracks edits; sort by the
        /// first for recently active threads.
        /// </summary>
        public DateTime? CreateTime { get; set; }

        public DateTime? LastModifyTime { get; set; }
    }

    public class PostQuery : SimpleSql.Query
    {
        public int? ForumId { get; set; }

        public int? UserId { get; set; }

        public bool? IsEnable { get; set; }

        public string TitleContains { get; set; }

        public DateTime? CreateTimeTo { get; set; }

        /// <summary>
        /// Starts as false like the other IsDelete filters, while IsEnable starts null.
        /// </summary>
        public bool? IsDelete { get; set; } = false;
    }

    /// <summary>
    /// 帖子回复
    /// </summary>
    [SimpleSql.DBTable("PostComments")]
    public class PostComment
    {
        /// <summary>
        /// ParentId points at another PostComment being quoted, not at the post; PostId gives the
        /// thread.
        /// </summary>
        public int? Id { get; set; }

        /// <summary>
        /// 帖子Id
        /// </summary>
        public int? PostId { get; set; }

        /// <summary>
        /// 回复用户Id
        /// </summary>
        public int? UserId { get; set; }

        /// <summary>
        /// 引用的回复Id
        /// </summary>
        public int? ParentId { get; set; }

        /// <summary>
        /// 内容
        /// </summary>
        public string CContent { get; set; }

        /// <summary>
        /// 是否删除
        /// </summary>
        public bool? IsDelete { get; set; }

        public DateTime? CreateTime { get; set; }
    }

    public class PostCommentQuery : SimpleSql.Query
    {
        public int? PostId { get; set; }

        /// <summary>
        /// ParentId filters replies quoting one comment.
        /// </summary>
        public int? ParentId { get; set; }

        public DateTime? CreateTimeTo { get; set; }

        public bool? IsDelete { get; set; } = false;
    }
}
