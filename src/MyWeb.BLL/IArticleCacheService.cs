/*
 * Declares a single method that returns a list of tags for an integer num argument.
 */
using MyWeb.Models;
using System.Collections.Generic;

namespace MyWeb.BLL
{
    public interface IArticleCacheService
    {
        List<Tag> QueryTags(int num);
    }
}
