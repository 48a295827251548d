/*
 * Records and removes a signed-in user's reaction, an EnumBehaviorType value, on an article or
 * post, and returns the new total. Index first confirms that the target exists and that the user
 * has no matching Behavior row before it creates one, so a repeated post does not add a second
 * row. Delete goes straight to the behavior service. Both actions reply with the count from
 * GetBehaviorCount after the change, and they answer 401 to anonymous callers.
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
    public class BehaviorsController : Controller
    {
        private readonly IBehaviorService _behaviorService;

        private readonly IPostService _postService;

        private readonly IBaseService _baseService;

        public BehaviorsController(IBehaviorService behaviorService,
            IPostService postService,
            IBaseService baseService)
        {
            _postService = postService;
            _behaviorService = behaviorService;
            _baseService = baseService;
        }

        /// <summary>
        /// 点赞
        /// </summary>
        [HttpPost]
        public ActionResult Index(int? referenceId, EnumBehaviorReferenceType? referenceType, EnumBehaviorType? type)
        {
            this.CheckArgumentMissingForAjax(referenceId);
            this.CheckArgumentMissingForAjax(referenceType);
            this.CheckArgumentMissingForAjax(type);

            if (!UserState.IsLogin)
            {
                return new HttpUnauthorizedResult();
            }

            // Only Article and Post targets can set exist. Any other reference type, or an id with
            // no row, skips creation but still returns the current count.
            var exist = false;
            if (referenceType == EnumBehaviorReferenceType.Article)
            {
                if (_baseService.QueryById<Article>(referenceId) != null)
                {
                    exist = true;
                }
            }
            else if (referenceType == EnumBehaviorReferenceType.Post)
            {
                if (_baseService.QueryById<Post>(referenceId) != null)
                {
                    exist = true;
                }
            }

            if (exist)
            {
                // 如果之前没赞过
                if (_baseService.Query<Behavior>(new BehaviorQuery()
                {
                    UserId = UserState.Info.Id,
                    ReferenceId = referenceId,
                    ReferenceType = referenceType,
                    Type = type,
                }).FirstOrDefault() == null)
                {
                    // This runs only when no Behavior row matches this user, target and type,
                    // which keeps the count from growing on repeated clicks.
                    _behaviorService.Create(new Behavior()
                    {
                        ReferenceId = referenceId,
                        Type = type,
                        UserId = UserState.Info.Id,
                        ReferenceType = referenceType,
                    });
                }
            }

            // Reading .Value on the three arguments assumes the checks at the top have already
            // stopped any request where one of them is missing.
            return this.Success(new
            {
                count = _behaviorService.GetBehaviorCount(referenceId.Value, referenceType.Value, type.Value)
            });
        }

        /// <summary>
        /// 取消点赞
        /// </summary>
        [HttpPost]
        public ActionResult Delete(int? referenceId, EnumBehaviorReferenceType? referenceType, EnumBehaviorType? type)
        {
            this.CheckArgumentMissingForAjax(referenceId);
            this.CheckArgumentMissingForAjax(referenceType);
            this.CheckArgumentMissingForAjax(type);

            if (UserState.IsLogin)
            {
                // The delete runs whether or not the user had reacted before. The count returned
                // afterwards reflects the stored state in either case.
                _behaviorService.Delete(referenceId.Value, referenceType.Value, type.Value, UserState.Info.Id.Value);

                return this.Success(new
                {
                    count = _behaviorService.GetBehaviorCount(referenceId.Value, referenceType.Value, type.Value)
                });
            }
            else
            {
                return new HttpUnauthorizedResult();
            }
        }
    }
}
