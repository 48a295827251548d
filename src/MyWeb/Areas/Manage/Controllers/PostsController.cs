/*
 * Lets the manage area list, soft-delete and edit forum posts. Index sorts pinned posts first,
 * applies the same one-day widening of CreateTimeTo used for comments, and loads the forums and
 * the authors on the page for the view. Delete removes the favorites that point at the post, then
 * flags the post and all of its comments. The GET Edit loads the post with the forums ordered by
 * Sort and Id. The POST Edit copies the submitted fields onto the stored post and saves it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using HtmlAgilityPack;
using MyWeb.Attributes;
using MyWeb.Extensions;
using MyWeb.Models.Database;
using MyWeb.Service;
using SimpleSql;

namespace MyWeb.Areas.Manage.Controllers
{
    [ManageLogin]
    public class PostsController : Controller
    {
        private readonly IWebConfigCacheService _webConfigCacheService;
        private readonly IPostService _postService;
        private readonly IBaseService _baseService;
        private readonly IUserService _userService;
        private readonly IFavoriteService _favoriteService;

        public PostsController(IPostService postService, IWebConfigCacheService webConfigCacheService,
            IBaseService baseService,IUserService userService, IFavoriteService favoriteService)
        {
            _postService = postService;
            _webConfigCacheService = webConfigCacheService;
            _baseService = baseService;
            _userService = userService;
            _favoriteService = favoriteService;
        }

        [HttpGet]
        public ActionResult Index(PostQuery query)
        {
            // Both keys sort descending, so pinned posts come first and the newest Id comes first
            // within each group.
            query.SetOrderBy("IsTop,Id");
            query.OrderDirection = OrderDirection.Desc;

            if (query.CreateTimeTo.HasValue)
            {
                // Moved one day later so the chosen end day is included. The bound is moved back
                // after the query so the form redisplays the entered date.
                query.CreateTimeTo = query.CreateTimeTo.Value.AddDays(1);
            }

            var list = _baseService.PagedQuery<Post>(query);

            ViewBag.Forums = _baseService.Query<Forum>(new ForumQuery());

            if (query.CreateTimeTo.HasValue)
            {
                query.CreateTimeTo = query.CreateTimeTo.Value.AddDays(-1);
            }

            var users = new List<User>();
            if (list.Any())
            {
                // Each post on the page contributes its author's id and duplicates are removed, so
                // users are loaded in a single call.
                users = _userService.QueryUsers(list.Select(x => x.UserId.Value).Distinct().ToArray()).ToList();
            }
            
            ViewBag.Users = users;
            ViewBag.Query = query;
            return View(list);

        }

        [HttpPost]
        public ActionResult Delete(int id)
        {
            var post = _baseService.QueryById<Post>(id);
            if (post != null)
            {
                // Favorites that point at this post are removed before the post itself is flagged.
                _favoriteService.ReferenceDelete(id, EnumFavoriteReferenceType.Post);
                post.IsDelete = true;
                _baseService.Update(post);

                // Comments are selected by PostId rather than by ParentId, so replies at every
                // depth are flagged in this one loop. No comment recount is made here.
                var comments = _baseService.Query<PostComment>(new PostCommentQuery { PostId = id });
                foreach (var comment in comments)
                {
                    comment.IsDelete = true;
                    _baseService.Update(comment);
                }
            }
            return this.Success();
        }

        [HttpGet]
        public ActionResult Edit(int id)
        {
            var post = _baseService.QueryById<Post>(id);
            if (post != null)
            {
                var forumsQuery = new ForumQuery();
                forumsQuery.SetOrderBy("Sort,Id");
                var forums = _baseService.Query<Forum>(forumsQuery);
                ViewBag.Forums = forums;
                this.SetReturnUrl("Posts");
                return View(post);
            }
            else
            {
                // An unknown id sends the user back to the post list.
                return Redirect("/manage/posts");
            }
        }

        [HttpPost]
        [ValidateInput(false)]
        public ActionResult Edit(Post item)
        {
            if (item.Id.HasValue)
            {
                // The stored post is reloaded so that fields missing from the form keep their
                // saved values. TryUpdateModel then copies only the values that were bound from
                // the request onto it.
                item = _baseService.QueryById<Post>(item.Id);
                if (item == null)
                {
                    return this.Fail();
                }
                TryUpdateModel(item);
                _baseService.Update(item, new { item.Id });
                return this.Success(new { item.Id });
            }
            else
            {
                // A post without an Id is rejected, so this action cannot create posts.
                return this.Fail();
            }
        }

    }
}
