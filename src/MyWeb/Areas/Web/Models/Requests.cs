/*
 * Binds the front-end form posts for article comments, forum posts, post replies, pinning and
 * password changes. Each class is a plain set of nullable or string fields with no validation of
 * its own.
 */
namespace MyWeb.Areas.Web.Models
{
    /// <summary>
    /// 文章评论
    /// </summary>
    public class CommentRequest
    {
        public int? ArticleId { get; set; }
        public int? TargetCommentId { get; set; }
        public string CContent { get; set; }
        public string VerificationCode { get; set; }
    }

    /// <summary>
    /// 发帖、编辑帖子
    /// </summary>
    public class PostRequest
    {
        public int? Id { get; set; }
        public int? ForumId { get; set; }
        public string Title { get; set; }
        public string PContent { get; set; }
        public string VerificationCode { get; set; }
    }

    /// <summary>
    /// 回复、编辑回复
    /// </summary>
    public class PostCommentRequest
    {
        public int? Id { get; set; }
        public int? PostId { get; set; }
        public int? ParentId { get; set; }
        public string CContent { get; set; }
        public string VerificationCode { get; set; }
    }

    /// <summary>
    /// 置顶
    /// </summary>
    public class PinToTopRequest
    {
        public int? PostId { get; set; }
        /// <summary>
        /// isTop is lower-case, unlike the other properties. ASP.NET MVC model binding matches
        /// names case-insensitively, so a posted IsTop still binds to it.
        /// </summary>
        public bool? isTop { get; set; }
    }

    /// <summary>
    /// 修改密码
    /// </summary>
    public class ResetPasswordRequest
    {
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
        public string RePassword { get; set; }
    }
}
