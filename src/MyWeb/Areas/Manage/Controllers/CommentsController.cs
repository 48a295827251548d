/*
 * Admin list and delete for comments. Listing loads the authors of the paged comments in one user
 * query for the view. Deleting removes a comment and, recursively, every reply whose
 * TargetCommentId chains back to it. It then recounts the article's comment quantity.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace MyWeb.Areas.Manage.Controllers
{
    using MyWeb.Attributes;
    using MyWeb.Extensions;
    using MyWeb.Models.Database;
    using MyWeb.Service;
    using SimpleSql;

    [ManageLogin]
    public class CommentsController : Controller
    {
        private readonly IArticleService _articleService;

        private readonly IWebConfigCacheService _webConfigCacheService;

        private readonly IBaseService _baseService;
        private readonly IUserService _userService;

        public CommentsController(IArticleService articleService, IWebConfigCacheService webConfigCacheService, IBaseService baseService, IUserService userService)
        {
            _articleService = articleService;
            _webConfigCacheService = webConfigCacheService;
            _baseService = baseService;
            _userService = userService;
        }

        public ActionResult Index(CommentQuery query)
        {
            // Same one-day widening of the upper date bound as the article list, restored after
            // the query.
            if (query.CreateTimeTo.HasValue)
            {
                query.CreateTimeTo = query.CreateTimeTo.Value.AddDays(1);
            }
            var comments = _articleService.PagedQuery(query);
            if (query.CreateTimeTo.HasValue)
            {
                query.CreateTimeTo = query.CreateTimeTo.Value.AddDays(-1);
            }
            var users = new List<User>();
            // Distinct non-null author ids. With none, the user service is not called and the view
            // gets an empty list.
            var userIds = comments.Where(x => x.UserId.HasValue).Select(x => x.UserId.Value).Distinct().ToArray();
            if (userIds.Any())
            {
                users = _userService.QueryUsers(userIds).ToList();
            }
            ViewBag.Users = users;
            ViewBag.Query = query;
            return View(comments);
        }

        [HttpPost]
        public ActionResult Delete(int id)
        {
            // An unknown id is not an error. The action still reports success.
            var comment = _baseService.QueryById<Comment>(id);
            if (comment != null)
            {
                _articleService.Delete(new CommentQuery { Id = comment.Id.Value });
                DeleteChildren(comment.Id.Value);
                // Recount only after the whole reply tree is gone, so the quantity reflects every
                // removed comment.
                _articleService.CountCommentQuantity(comment.ArticleId.Value);
            }
            return this.Success();
        }

        /// <summary>
        /// Depth-first: each direct reply is deleted, then its own replies, so recursion depth
        /// equals the reply nesting depth.
        /// </summary>
        private void DeleteChildren(int id)
        {
            foreach (var child in _baseService.Query<Comment>(new CommentQuery { TargetCommentId = id }))
            {
                _articleService.Delete(new CommentQuery { Id = child.Id });
                DeleteChildren(child.Id.Value);
            }
        }
    }
}
