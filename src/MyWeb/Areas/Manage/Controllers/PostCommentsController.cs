/*
 * Lets the manage area list post comments and soft-delete a comment together with all of its
 * replies. Index runs a paged query with an adjustable date filter, then loads the users who wrote
 * the comments on that page for the view. Delete flags the comment, walks its reply tree by
 * ParentId through DeleteChildren, and then asks the post service to recount the post's comments.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using MyWeb.Attributes;
using MyWeb.Extensions;
using MyWeb.Models.Database;
using MyWeb.Service;
using SimpleSql;

namespace MyWeb.Areas.Manage.Controllers
{
    [ManageLogin]
    public class PostCommentsController : Controller
    {
        private readonly IWebConfigCacheService _webConfigCacheService;
        private readonly IPostService _postService;
        private readonly IBaseService _baseService;
        private readonly IUserService _userService;
        
        public PostCommentsController(IPostService postService, IWebConfigCacheService webConfigCacheService, IBaseService baseService,IUserService userService)
        {
            _postService = postService;
            _webConfigCacheService = webConfigCacheService;
            _baseService = baseService;
            _userService = userService;
        }

       
        public ActionResult Index(PostCommentQuery query)
        {
            if (query.CreateTimeTo != null)
            {
                // The upper date bound is moved one day later for the query, so a bound of day D
                // is sent as D+1 and the chosen end day is included. It is moved back afterwards
                // so the form shows the date the user entered.
                query.CreateTimeTo = query.CreateTimeTo.Value.AddDays(1);
            }
            var list = _baseService.PagedQuery<PostComment>(query);
            if (query.CreateTimeTo != null)
            {
                query.CreateTimeTo = query.CreateTimeTo.Value.AddDays(-1);
            }
            var users =new  List<User>();
            // Comments with no UserId are skipped and duplicate authors are collapsed. If no ids
            // remain, QueryUsers is not called and the view gets an empty list.
            var userIds = list.Where(x => x.UserId!= null).Select(x => x.UserId.Value).Distinct().ToArray();
            if (userIds.Any())
            {
                users = _userService.QueryUsers(userIds).ToList();   
            }
            ViewBag.Users = users;
            ViewBag.Query = query;
            return View(list);
        }

        [HttpPost]
        public ActionResult Delete(int id)
        {
            var comment = _baseService.QueryById<PostComment>(id);
            if (comment != null)
            {
                comment.IsDelete = true;
                _baseService.Update(comment);
                // Replies are flagged after their parent, so a reply is never left visible under a
                // deleted comment.
                DeleteChildren(comment.Id.Value);
                // The recount runs only after the whole subtree has been flagged, so none of the
                // removed comments are included in the count.
                _postService.CountCommentQuantity(comment.PostId.Value);
            }
            return this.Success();
        }

        /// <summary>
        /// Flags replies depth-first by recursing on each child's Id, which runs one query for
        /// every comment in the tree.
        /// </summary>
        private void DeleteChildren(int id)
        {
            var children = _baseService.Query<PostComment>(new PostCommentQuery{ParentId = id});
            foreach (var child in children)
            {
                child.IsDelete = true;
                _baseService.Update(child);
                DeleteChildren(child.Id.Value);
            }
        }
    }
}
