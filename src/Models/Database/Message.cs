/*
 * Defines the message tables and the filters used to query them. A Message row holds the title,
 * body, sender and type. MessageUser links a message to one recipient id. UserMessage records each
 * user's read and delete flags for one message. UserMessageModel pairs those flags with the full
 * Message for display. Each query class adds its filter properties on top of SimpleSql.Query.
 */
using System;

namespace MyWeb.Models.Database
{
    /// <summary>
    /// 消息
    /// </summary>
    [SimpleSql.DBTable("Messages")]
    public class Message
    {
        public int? Id { get; set; }

        public string Title { get; set; }

        public string MContent { get; set; }

        /// <summary>
        /// 发送人Id
        /// </summary>
        public int? UserId { get; set; }

        /// <summary>
        /// 消息类型
        /// </summary>
        public EnumMessageType? Type { get; set; }

        /// <summary>
        /// 是否删除
        /// </summary>
        public bool? IsDelete { get; set; }

        public DateTime? CreateTime { get; set; }
    }

    public class MessageQuery : SimpleSql.Query
    {
    }

    /// <summary>
    /// 私信的接收人
    /// </summary>
    [SimpleSql.DBTable("MessageUsers")]
    public class MessageUser
    {
        public int? Id { get; set; }

        public int? MessageId { get; set; }

        public int? UserId { get; set; }
    }

    /// <summary>
    /// 用户收到的消息
    /// </summary>
    [SimpleSql.DBTable("UserMessages")]
    public class UserMessage
    {
        public int? Id { get; set; }

        public int? UserId { get; set; }

        public int? MessageId { get; set; }

        /// <summary>
        /// 是否已读
        /// </summary>
        public bool? IsRead { get; set; }

        /// <summary>
        /// 是否删除
        /// </summary>
        public bool? IsDelete { get; set; }
    }

    public class UserMessageQuery : SimpleSql.Query
    {
        public int? UserId { get; set; }

        public bool? IsRead { get; set; }

        /// <summary>
        /// A new query starts with this set to false, so a caller who wants deleted rows has to
        /// change it.
        /// </summary>
        public bool? IsDelete { get; set; } = false;
    }

    /// <summary>
    /// 用户消息视图
    /// </summary>
    public class UserMessageModel
    {
        /// <summary>
        /// UserMessage的Id
        /// </summary>
        public int? Id { get; set; }

        public int? UserId { get; set; }

        public bool? IsRead { get; set; }

        /// <summary>
        /// Holds the whole Message rather than its id, so the model carries the title, body and
        /// type along with the per-user flags.
        /// </summary>
        public Message Message { get; set; }
    }
}
