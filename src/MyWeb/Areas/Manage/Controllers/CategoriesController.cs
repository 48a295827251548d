/*
 * Admin list, edit and delete for categories, following the same load-then-bind save pattern as
 * articles. Deleting a category cascades: it collects the ids of the category's articles, deletes
 * their comments, then those articles, then the category.
 */
using System.Linq;
using System.Web.Mvc;

namespace MyWeb.Areas.Manage.Controllers
{
    using MyWeb.Attributes;
    using MyWeb.Extensions;
    using MyWeb.Models.Database;
    using MyWeb.Service;

    [ManageLogin]
    public class CategoriesController : Controller
    {
        private readonly IArticleService _articleService;

        private readonly IBaseService _baseService;

        public CategoriesController(IArticleService articleService, IBaseService baseService)
        {
            _articleService = articleService;
            _baseService = baseService;
        }

        public ActionResult Index(CategoryQuery query)
        {
            var categories = _baseService.PagedQuery<Category>(query);
            ViewBag.Query = query;
            return View(categories);
        }

        [HttpGet]
        public ActionResult Edit(int? id)
        {
            var category = new Category();
            if (id.HasValue)
            {
                category = _baseService.QueryById<Category>(id);
            }
            this.SetReturnUrl("Categories");
            return View(category);
        }

        [HttpPost]
        public ActionResult Edit(Category item)
        {
            // Reload the stored row so TryUpdateModel only overwrites posted fields.
            if (item.Id.HasValue)
            {
                item = _baseService.QueryById<Category>(item.Id);
            }
            TryUpdateModel(item);
            // An Id selects update by Id. Otherwise a new category is inserted.
            if (item.Id.HasValue)
            {
                _baseService.Update(item, new { item.Id });
            }
            else
            {
                _baseService.Create(item);
            }
            return this.Success(new { item.Id });
        }

        [HttpPost]
        public ActionResult Delete(int id)
        {
            // Comments go first, then articles, then the category, so no comment or article is
            // left pointing at a deleted parent.
            var articles = _baseService.Query<Article>(new ArticleQuery { CategoryId = id });
            var articleIds = articles.Select(x => x.Id).ToArray();
            _articleService.Delete(new CommentQuery { ArticleIds = articleIds });
            _articleService.Delete(new ArticleQuery { Ids = articleIds });
            _articleService.Delete(new CategoryQuery { Id = id });
            return this.Success();
        }
    }
}
