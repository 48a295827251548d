/*
 * Adds and removes a signed-in user's favorite on an article or post and reports the target's
 * favorite count. Adding first confirms that the target row exists and that this user has no
 * Favorite for it yet, so a repeated request keeps a single favorite. Removal goes straight to the
 * favorite service. Anonymous callers get 401 from both actions.
 */
using MyWeb.Extensions;
using MyWeb.Models;
using MyWeb.Models.Database;
using MyWeb.Service;
using SimpleSql;
using System.Linq;
using System.Web.Mvc;

namespace MyWeb.Areas.Utility.Controllers
{
    public class FavoritesController : Controller
    {
        private readonly IFavoriteService _favoriteService;

        private readonly IArticleService _articleService;

        private readonly IPostService _postService;

        private readonly IBaseService _baseService;

        public FavoritesController(IFavoriteService favoriteService,
            IArticleService articleService,
            IPostService postService,
            IBaseService baseService)
        {
            _articleService = articleService;
            _postService = postService;
            _favoriteService = favoriteService;
            _baseService = baseService;
        }

        /// <summary>
        /// 收藏
        /// </summary>
        [HttpPost]
        public ActionResult Index(int? referenceId, EnumFavoriteReferenceType? referenceType)
        {
            this.CheckArgumentMissingForAjax(referenceId);
            this.CheckArgumentMissingForAjax(referenceType);

            if (!UserState.IsLogin)
            {
                return new HttpUnauthorizedResult();
            }

            // Article and Post are the only reference types checked. For any other type, or an id
            // without a row, nothing is created and the existing count is returned.
            var exist = false;
            if (referenceType == EnumFavoriteReferenceType.Article)
            {
                if (_baseService.QueryById<Article>(referenceId) != null)
                {
                    exist = true;
                }
            }
            else if (referenceType == EnumFavoriteReferenceType.Post)
            {
                if (_baseService.QueryById<Post>(referenceId) != null)
                {
                    exist = true;
                }
            }

            if (exist)
            {
                // 如果之前没收藏过
                if (_baseService.Query<Favorite>(new FavoriteQuery
                {
                    UserId = UserState.Info.Id,
                    ReferenceId = referenceId,
                    ReferenceType = referenceType
                }).FirstOrDefault() == null)
                {
                    // The lookup above filters on user, reference id and reference type, so this
                    // runs only for the first favorite of that combination.
                    _favoriteService.Create(referenceId.Value, referenceType.Value, UserState.Info.Id.Value);
                }
            }

            // The count is read after any insert, so the caller sees a total that includes this
            // user's favorite.
            return this.Success(new
            {
                count = _favoriteService.GetFavoriteCount(referenceId.Value, referenceType.Value)
            });
        }

        /// <summary>
        /// 取消收藏
        /// </summary>
        [HttpPost]
        public ActionResult Delete(int? referenceId, EnumFavoriteReferenceType? referenceType)
        {
            this.CheckArgumentMissingForAjax(referenceId);
            this.CheckArgumentMissingForAjax(referenceType);

            if (UserState.IsLogin)
            {
                // This is called without first checking that a favorite exists. The count query
                // that follows reports the result either way.
                _favoriteService.Delete(referenceId.Value, referenceType.Value, UserState.Info.Id.Value);

                return this.Success(new
                {
                    count = _favoriteService.GetFavoriteCount(referenceId.Value, referenceType.Value)
                });
            }
            else
            {
                return new HttpUnauthorizedResult();
            }
        }
    }
}
