/*
 * Admin controller for articles: it lists them with paging and a date filter, shows the edit form,
 * saves a posted article, and deletes an article along with its comments and favorite references.
 * Saving loads the stored row when an Id is posted, so fields missing from the form keep their
 * values, and then binds the form over it. If no cover is given or uploaded, it scans the
 * content's img tags for the first site-local image large enough to fill 240×160. It scales and
 * center-crops that image, saves it as a JPEG in a per-day folder, and uses its path as the cover.
 * Before storing, title and alt attributes holding a bare image file name are replaced with the
 * encoded article title.
 */
using System;
using System.Drawing;
using System.IO;
using System.Web;
using System.Text.RegularExpressions;
using System.Web.Mvc;

namespace MyWeb.Areas.Manage.Controllers
{
    using MyWeb.Attributes;
    using MyWeb.Extensions;
    using MyWeb.Models.Database;
    using MyWeb.Service;
    using SimpleSql;

    [ManageLogin]
    public class ArticlesController : Controller
    {
        private readonly IArticleService _articleService;

        private readonly IWebConfigCacheService _webConfigCacheService;

        private readonly IBaseService _baseService;
        private readonly IFavoriteService _favoriteService;

        public ArticlesController(IArticleService articleService, IWebConfigCacheService webConfigCacheService, IBaseService baseService, IFavoriteService favoriteService)
        {
            _articleService = articleService;
            _webConfigCacheService = webConfigCacheService;
            _baseService = baseService;
            _favoriteService = favoriteService;
        }

        public ActionResult Index(ArticleQuery query)
        {
            // 默认排序规则：置顶优先，Sort 越大越靠前，再按 Id 倒序（最新发布在前）
            query.SetOrderBy("IsTop,Sort,Id");
            query.OrderDirection = OrderDirection.Desc;
            // The upper date bound is pushed one day later only for the query. It is restored
            // below, so the search form shows the date the user actually entered.
            if (query.CreateTimeTo.HasValue)
            {
                query.CreateTimeTo = query.CreateTimeTo.Value.AddDays(1);
            }
            var articles = _baseService.PagedQuery<Article>(query);
            // Undo the one-day shift so ViewBag.Query echoes the original input.
            if (query.CreateTimeTo.HasValue)
            {
                query.CreateTimeTo = query.CreateTimeTo.Value.AddDays(-1);
            }
            ViewBag.Categories = _baseService.Query<Category>(new CategoryQuery());
            ViewBag.Query = query;
            return View(articles);
        }

        [HttpGet]
        public ActionResult Edit(int? id)
        {
            // A new article starts with Sort 50 and not pinned to the top.
            var article = new Article { Sort = 50, IsTop = false };
            if (id.HasValue)
            {
                article = _baseService.QueryById<Article>(id);
            }
            ViewBag.Categories = _baseService.Query<Category>(new CategoryQuery());
            ViewBag.Tags = _articleService.QueryTags();
            this.SetReturnUrl("Articles");
            return View(article);
        }

        /// <summary>
        /// Request validation is turned off for this action so the HTML article body can be posted.
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult Edit(Article item)
        {
            // For a new article, Sort starts at 50. For an existing one, item is replaced by the
            // stored row just below, so this value is dropped. In both cases a posted Sort can
            // still overwrite it in TryUpdateModel.
            item.Sort = 50;
            if (item.Id.HasValue)
            {
                // Reload the stored article so properties absent from the post keep their saved
                // values. TryUpdateModel then overlays the posted ones.
                item = _baseService.QueryById<Article>(item.Id);
                if (item == null)
                {
                    return this.Fail("文章不存在");
                }
            }
            TryUpdateModel(item);
            // Content is never null past this point, because Regex.Matches and Regex.Replace below
            // throw on a null input.
            item.AContent = item.AContent ?? string.Empty;
            // An uploaded file is used only when no cover URL was posted.
            if (string.IsNullOrEmpty(item.CoverImg))
            {
                var file = Request.Files["CoverImgFile"];
                if (file != null && file.ContentLength > 0 && file.ExtensionValid())
                {
                    item.CoverImg = this.SaveImage(file);
                }
            }
            if (string.IsNullOrWhiteSpace(item.CoverImg))
            {
                // 自动找文章图片作为封面图
                int width = 0;
                int height = 0;
                // Captures each img tag's src value, quoted or unquoted, into the imgUrl group.
                var reg = new Regex("<img\\b[^<>]*?\\bsrc[\\s\\t\\r\\n]*=[\\s\\t\\r\\n]*[\"']?[\\s\\t\\r\\n]*(?<imgUrl>[^\\s\\t\\r\\n\"'<>]*)[^<>]*?/?[\\s\\t\\r\\n]*>");
                var matches = reg.Matches(item.AContent);
                if (matches.Count > 0)
                {
                    var completed = false;
                    foreach (Match match in matches)
                    {
                        // Stop after the first image that produced a cover.
                        if (completed) { break; }
                        var imgUrl = match.Groups["imgUrl"].Value;
                        // Absolute http/https sources are skipped. Only site paths are loaded, and
                        // one that fails to load moves on to the next match.
                        if (!imgUrl.ToLower().StartsWith("http://") && !imgUrl.ToLower().StartsWith("https://"))
                        {
                            using (var img = this.LoadSiteImage(imgUrl))
                            {
                                if (img == null) { continue; }
                                var fits = false;
                                // First try scaling to width 240. If the height then falls short
                                // of 160, try scaling to height 160. Integer math throughout.
                                // Example 800×600: height 240*600/800=180, fits. Example 1000×200:
                                // height 48 fails, so width becomes 160*1000/200=800 and it fits.
                                // Example 300×150: height 120 fails and 150<160, so the image is
                                // skipped.
                                if (img.Width >= 240)
                                {
                                    width = 240;
                                    height = 240 * img.Height / img.Width;
                                    if (height >= 160)
                                    {
                                        fits = true;
                                    }
                                }
                                if (!fits)
                                {
                                    if (img.Height >= 160)
                                    {
                                        height = 160;
                                        width = 160 * img.Width / img.Height;
                                        if (width >= 240)
                                        {
                                            fits = true;
                                        }
                                    }
                                }
                                if (fits)
                                {
                                    completed = true;
                                    // Draw the whole source into a width×height bitmap, then copy
                                    // a centered 240×160 window out of it.
                                    using (var image = new Bitmap(width, height))
                                    {
                                        using (var g = Graphics.FromImage(image))
                                        {
                                            g.DrawImage(img, new Rectangle(0, 0, width, height), new Rectangle(0, 0, img.Width, img.Height), GraphicsUnit.Pixel);
                                            using (var jpg = new Bitmap(240, 160))
                                            {
                                                using (var jpgG = Graphics.FromImage(jpg))
                                                {
                                                    // Width 240 means the extra lies vertically. For
                                                    // 240×180 the crop starts at row (180-160)/2=10.
                                                    // Otherwise height is 160, and for 800 wide the crop
                                                    // starts at column (800-240)/2=280.
                                                    if (width == 240)
                                                    {
                                                        jpgG.DrawImage(image, new Rectangle(0, 0, 240, 160), new Rectangle(0, (height - 160) / 2, 240, 160), GraphicsUnit.Pixel);
                                                    }
                                                    else
                                                    {
                                                        jpgG.DrawImage(image, new Rectangle(0, 0, 240, 160), new Rectangle((width - 240) / 2, 0, 240, 160), GraphicsUnit.Pixel);
                                                    }
                                                    // The file is named with a hyphen-free GUID inside a
                                                    // yyyyMMdd folder that is created on demand.
                                                    var jpgFileName = Guid.NewGuid().ToString().Replace("-", string.Empty);
                                                    var extension = ".jpg";
                                                    var folderName = DateTime.Now.ToString("yyyyMMdd");
                                                    var folderPath = Server.MapPath(string.Format("~/Files/images/{0}/", folderName));
                                                    if (!Directory.Exists(folderPath))
                                                    {
                                                        Directory.CreateDirectory(folderPath);
                                                    }
                                                    jpg.Save(folderPath + jpgFileName + extension, System.Drawing.Imaging.ImageFormat.Jpeg);
                                                    // The stored cover is the site-relative URL of the
                                                    // file just saved.
                                                    item.CoverImg = string.Format("/Files/images/{0}/{1}" + extension, folderName, jpgFileName);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The current manager becomes the owner, also when editing an existing article.
            item.UserId = UserState.Info.Id;
            // title 属性处理（标题编码后作为属性值）
            var title = HttpUtility.HtmlAttributeEncode(item.Title ?? string.Empty).Replace("$", "$$");
            // Matches values such as title="photo.jpg": word characters, any one character, then
            // png, jpg or gif.
            var titleReg = new Regex("title=\"\\w+.(png|jpg|gif)\"");
            item.AContent = titleReg.Replace(item.AContent, "title=\"" + title + "\"");
            // alt 属性处理
            var altReg = new Regex("alt=\"\\w+.(png|jpg|gif)\"");
            item.AContent = altReg.Replace(item.AContent, "alt=\"" + title + "\"");
            // An Id means update keyed by that Id. No Id means insert.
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
            // Remove favorites that reference the article and its comments before the article row
            // itself.
            _favoriteService.ReferenceDelete(id, EnumFavoriteReferenceType.Article);
            _articleService.Delete(new CommentQuery { ArticleId = id });
            _articleService.Delete(new ArticleQuery { Id = id });
            return this.Success();
        }
    }
}
