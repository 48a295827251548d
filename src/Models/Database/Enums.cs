using System.ComponentModel;

namespace MyWeb.Models.Database
{
    /// <summary>
    /// 文章状态
    /// </summary>
    public enum EnumArticleStatus
    {
        /// <summary>
        /// 未审核
        /// </summary>
        [Description("未审核")]
        NotRead = 1,

        /// <summary>
        /// 已发布（审核通过）
        /// </summary>
        [Description("审核通过")]
        PUBLISHED = 2
    }

    /// <summary>
    /// 评论状态
    /// </summary>
    public enum EnumCommentStatus
    {
        /// <summary>
        /// 启用
        /// </summary>
        [Description("启用")]
        Enable = 2
    }

    /// <summary>
    /// 用户状态
    /// </summary>
    public enum EnumUserStatus
    {
        /// <summary>
        /// 正常
        /// </summary>
        [Description("正常")]
        Enable = 1
    }

    /// <summary>
    /// 文章统计类型
    /// </summary>
    public enum EnumArticleStatType
    {
        /// <summary>
        /// 访问量
        /// </summary>
        [Description("访问量")]
        ARTICLE_READ = 1
    }

    /// <summary>
    /// 经验记录类型
    /// </summary>
    public enum EnumExpRecordType
    {
        /// <summary>
        /// 签到
        /// </summary>
        [Description("签到")]
        SignIn = 1
    }

    /// <summary>
    /// 消息类型
    /// </summary>
    public enum EnumMessageType
    {
        /// <summary>
        /// 公告
        /// </summary>
        [Description("公告")]
        Public = 1,

        /// <summary>
        /// 私信
        /// </summary>
        [Description("私信")]
        Private = 2
    }

    /// <summary>
    /// 日志类型
    /// </summary>
    public enum EnumLogType
    {
        /// <summary>
        /// 数据库操作
        /// </summary>
        [Description("数据库操作")]
        DbOperation = 1
    }

    /// <summary>
    /// 收藏对象类型
    /// </summary>
    public enum EnumFavoriteReferenceType
    {
        /// <summary>
        /// 文章
        /// </summary>
        [Description("文章")]
        Article = 1,

        /// <summary>
        /// 帖子
        /// </summary>
        [Description("帖子")]
        Post = 2
    }

    /// <summary>
    /// 行为对象类型
    /// </summary>
    public enum EnumBehaviorReferenceType
    {
        /// <summary>
        /// 文章
        /// </summary>
        [Description("文章")]
        Article = 1,

        /// <summary>
        /// 帖子
        /// </summary>
        [Description("帖子")]
        Post = 2
    }

    /// <summary>
    /// 行为类型
    /// </summary>
    public enum EnumBehaviorType
    {
        /// <summary>
        /// 点赞
        /// </summary>
        [Description("点赞")]
        Zan = 1
    }
}
