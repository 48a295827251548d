/*
 * Builds one AdvertisementInfo from the Advertisement rows and keeps it in CacheHelper under the
 * key "Advertisements". Query reads the cache first. On a miss it loads the rows through
 * IBaseService and copies each enabled row's AContent into the property matching its Code, then
 * caches the result with the value 43200. Remove evicts that entry, so the next Query rebuilds it
 * from the database. The two methods share only that cache key.
 */
using Common;
using MyWeb.Models;
using MyWeb.Models.Database;
using System.Collections.Generic;
using System.Linq;

namespace MyWeb.Service.Cache
{
    /// <summary>
    /// Every field of the returned AdvertisementInfo is filled from a row whose Code equals one
    /// fixed string. A code with no enabled row leaves its property at its default.
    /// </summary>
    public class AdvertisementCacheService : IAdvertisementCacheService
    {
        /// <summary>
        /// Used only on a cache miss, to load the Advertisement rows.
        /// </summary>
        private readonly IBaseService _baseService;
        public AdvertisementCacheService(IBaseService baseService)
        {
            _baseService = baseService;
        }
        /// <summary>
        /// Returns the cached instance when one exists. Otherwise it rebuilds from a freshly
        /// constructed AdvertisementQuery, so database edits appear only after Remove is called or
        /// the entry expires.
        /// </summary>
        public AdvertisementInfo Query()
        {
            // A null here means a cache miss, whether the entry was never added, has expired or
            // was removed.
            AdvertisementInfo info = CacheHelper.Get<AdvertisementInfo>("Advertisements");
            if (info == null)
            {
                info = new AdvertisementInfo();
                var list = _baseService.Query<Advertisement>(new AdvertisementQuery());
                // When there are no rows, the empty AdvertisementInfo is returned but not cached.
                // Every later call queries the database again until at least one row exists.
                if (list.Any())
                {
                    // FirstOrDefault takes only the first row with a given code. For example, if
                    // two Nav_Bottom rows exist and the first has IsEnable false, NavBottom stays
                    // unset even though the second row is enabled.
                    var ent = list.FirstOrDefault(x => x.Code == "Nav_Bottom");
                    // The "== true" test means a row fills its slot only when IsEnable is exactly
                    // true; any other value skips it.
                    if (ent != null && ent.IsEnable == true)
                    {
                        info.NavBottom = ent.AContent;
                    }
                    ent = list.FirstOrDefault(x => x.Code == "User_Right_Bottom");
                    if (ent != null && ent.IsEnable == true)
                    {
                        info.UserRightBottom = ent.AContent;
                    }
                    ent = list.FirstOrDefault(x => x.Code == "User_Right_Top");
                    if (ent != null && ent.IsEnable == true)
                    {
                        info.UserRightTop = ent.AContent;
                    }
                    ent = list.FirstOrDefault(x => x.Code == "Right_Bottom");
                    if (ent != null && ent.IsEnable == true)
                    {
                        info.RightBottom = ent.AContent;
                    }
                    ent = list.FirstOrDefault(x => x.Code == "Right_Top");
                    if (ent != null && ent.IsEnable == true)
                    {
                        info.RightTop = ent.AContent;
                    }
                    ent = list.FirstOrDefault(x => x.Code == "Content_Bottom");
                    if (ent != null && ent.IsEnable == true)
                    {
                        info.ContentBottom = ent.AContent;
                    }
                    ent = list.FirstOrDefault(x => x.Code == "Content_Top");
                    if (ent != null && ent.IsEnable == true)
                    {
                        info.ContentTop = ent.AContent;
                    }
                    ent = list.FirstOrDefault(x => x.Code == "List_Bottom");
                    if (ent != null && ent.IsEnable == true)
                    {
                        info.ListBottom = ent.AContent;
                    }
                    ent = list.FirstOrDefault(x => x.Code == "List_Top");
                    if (ent != null && ent.IsEnable == true)
                    {
                        info.ListTop = ent.AContent;
                    }
                    ent = list.FirstOrDefault(x => x.Code == "Home_List_Bottom");
                    if (ent != null && ent.IsEnable == true)
                    {
                        info.HomeListBottom = ent.AContent;
                    }
                    ent = list.FirstOrDefault(x => x.Code == "Home_List_Top");
                    if (ent != null && ent.IsEnable == true)
                    {
                        info.HomeListTop = ent.AContent;
                    }
                    ent = list.FirstOrDefault(x => x.Code == "Html_Head");
                    if (ent != null && ent.IsEnable == true)
                    {
                        info.HtmlHead = ent.AContent;
                    }
                    ent = list.FirstOrDefault(x => x.Code == "Post_Top");
                    if (ent != null && ent.IsEnable == true)
                    {
                        info.PostTop = ent.AContent;
                    }
                    ent = list.FirstOrDefault(x => x.Code == "Post_Bottom");
                    if (ent != null && ent.IsEnable == true)
                    {
                        info.PostBottom = ent.AContent;
                    }
                    ent = list.FirstOrDefault(x => x.Code == "Forums_Right_Top");
                    if (ent != null && ent.IsEnable == true)
                    {
                        info.ForumsRightTop = ent.AContent;
                    }
                    ent = list.FirstOrDefault(x => x.Code == "Forums_Right_Bottom");
                    if (ent != null && ent.IsEnable == true)
                    {
                        info.ForumsRightBottom = ent.AContent;
                    }
                    ent = list.FirstOrDefault(x => x.Code == "Posts_Top");
                    if (ent != null && ent.IsEnable == true)
                    {
                        info.PostsTop = ent.AContent;
                    }
                    ent = list.FirstOrDefault(x => x.Code == "Posts_Bottom");
                    if (ent != null && ent.IsEnable == true)
                    {
                        info.PostsBottom = ent.AContent;
                    }
                    ent = list.FirstOrDefault(x => x.Code == "Forums_Bottom");
                    if (ent != null && ent.IsEnable == true)
                    {
                        info.ForumsBottom = ent.AContent;
                    }

                    // The entry is cached once every slot has been tried. It is also cached when
                    // rows exist but none match a known code, leaving every property unset.
                    CacheHelper.Add("Advertisements", info, 43200);
                }
            }
            return info;
        }

        /// <summary>
        /// Call this after advertisement rows change; otherwise Query keeps serving the old cached
        /// content.
        /// </summary>
        public void Remove()
        {
            CacheHelper.Remove("Advertisements");
        }
    }
}
