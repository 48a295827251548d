/*
 * Contract for cached tags, categories and hot articles; ArticleCacheService implements it.
 */
using MyWeb.Models;
using MyWeb.Models.Database;
using System.Collections.Generic;

namespace MyWeb.Service
{
    public interface IArticleCacheService
    {
        List<Tag> QueryTags(int num);

        List<Category> QueryCategories();

        List<Article> QueryHotArticles(int topNum);
    }
}
