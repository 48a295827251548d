/*
 * Builds an AdvertisementInfo that holds the content for each fixed ad slot, and keeps it in
 * CacheHelper under the key "Advertisements". On a cache miss, Query loads every Advertisement row
 * through IAdvertisementService. It copies the AContent of each enabled row whose Code names a
 * slot into the matching property. It caches the result only if the table returned rows. Remove
 * deletes the key so the next Query rebuilds from the database; until it is called, changed ads
 * are not seen while the entry lives.
 */
using Common;
using MyWeb.Models;
using MyWeb.Models.Database;
using System.Linq;


namespace MyWeb.BLL.Cache
{
    public class AdvertisementCacheService : IAdvertisementCacheService
    {
        readonly IAdvertisementService _advertisementService;

        public AdvertisementCacheService(IAdvertisementService advertisementService)
        {
            _advertisementService = advertisementService;
        }


        /// <summary>
        /// 查询表中所有记录
        /// </summary>
        public AdvertisementInfo Query()
        {
            // A cache hit returns the stored object as it is, and no database call is made.
            AdvertisementInfo result = CacheHelper.Get<AdvertisementInfo>("Advertisements");
            if (result != null)
            {
                return result;
            }

            result = new AdvertisementInfo();
            // PageSize int.MaxValue asks for all rows in one page, so no slot is missed because of
            // paging.
            var datas = _advertisementService.Query(new AdvertisementQuery { PageSize = int.MaxValue });
            if (datas.Any())
            {
                // Each slot takes the first row with its exact Code, and later rows with the same
                // Code are ignored. The check IsEnable == true leaves the property unset when
                // IsEnable is false or null, so a disabled slot looks the same as a missing one.
                Advertisement tmpItem = datas.FirstOrDefault(x => x.Code == "User_Right_Bottom");
                if (tmpItem != null && tmpItem.IsEnable == true)
                {
                    result.UserRightBottom = tmpItem.AContent;
                }

                tmpItem = datas.FirstOrDefault(x => x.Code == "User_Right_Top");
                if (tmpItem != null && tmpItem.IsEnable == true)
                {
                    result.UserRightTop = tmpItem.AContent;
                }

                tmpItem = datas.FirstOrDefault(x => x.Code == "Right_Bottom");
                if (tmpItem != null && tmpItem.IsEnable == true)
                {
                    result.RightBottom = tmpItem.AContent;
                }

                tmpItem = datas.FirstOrDefault(x => x.Code == "Right_Top");
                if (tmpItem != null && tmpItem.IsEnable == true)
                {
                    result.RightTop = tmpItem.AContent;
                }

                tmpItem = datas.FirstOrDefault(x => x.Code == "Content_Bottom");
                if (tmpItem != null && tmpItem.IsEnable == true)
                {
                    result.ContentBottom = tmpItem.AContent;
                }

                tmpItem = datas.FirstOrDefault(x => x.Code == "Content_Top");
                if (tmpItem != null && tmpItem.IsEnable == true)
                {
                    result.ContentTop = tmpItem.AContent;
                }

                tmpItem = datas.FirstOrDefault(x => x.Code == "List_Bottom");
                if (tmpItem != null && tmpItem.IsEnable == true)
                {
                    result.ListBottom = tmpItem.AContent;
                }

                tmpItem = datas.FirstOrDefault(x => x.Code == "List_Top");
                if (tmpItem != null && tmpItem.IsEnable == true)
                {
                    result.ListTop = tmpItem.AContent;
                }

                tmpItem = datas.FirstOrDefault(x => x.Code == "Home_List_Bottom");
                if (tmpItem != null && tmpItem.IsEnable == true)
                {
                    result.HomeListBottom = tmpItem.AContent;
                }

                tmpItem = datas.FirstOrDefault(x => x.Code == "Home_List_Top");
                if (tmpItem != null && tmpItem.IsEnable == true)
                {
                    result.HomeListTop = tmpItem.AContent;
                }

                tmpItem = datas.FirstOrDefault(x => x.Code == "Html_Head");
                if (tmpItem != null && tmpItem.IsEnable == true)
                {
                    result.HtmlHead = tmpItem.AContent;
                }

                // Only a non-empty table is cached. With no rows, the empty object is returned and
                // the next call queries again. The lifetime argument is 12 × 60 × 60 = 43,200.
                CacheHelper.Add("Advertisements", result, 12 * 60 * 60);
            }

            return result;
        }

        public void Remove()
        {
            CacheHelper.Remove("Advertisements");
        }
    }
}
