/*
 * Builds a ConfigInfo from the WebConfig table and caches it in CacheHelper under "WebConfigs".
 * Query fills it on a miss, and Remove drops the entry so the next Query rereads the table.
 */
using Common;
using MyWeb.Models;
using MyWeb.Models.Database;
using System.Linq;

namespace MyWeb.BLL.Cache
{
    public class WebConfigCacheService : IWebConfigCacheService
    {
        readonly IWebConfigService _webConfigService;

        public WebConfigCacheService(IWebConfigService webConfigService)
        {
            _webConfigService = webConfigService;
        }


        /// <summary>
        /// 查询表中所有记录
        /// </summary>
        public ConfigInfo Query()
        {
            ConfigInfo result = CacheHelper.Get<ConfigInfo>("WebConfigs");
            if (result == null)
            {
                result = new ConfigInfo();
                var datas = _webConfigService.Query(new WebConfigQuery { PageSize = int.MaxValue });
                if (datas.Any())
                {
                    // Each public property of ConfigInfo is matched by reflection to the first row
                    // whose ConfigKey equals its name exactly, and that property gets the row's
                    // ConfigValue. Properties with no row keep their defaults, and rows with no
                    // matching property are ignored.
                    foreach (var p in result.GetType().GetProperties())
                    {
                        string name = p.Name;
                        var tmpItem = datas.FirstOrDefault(x => x.ConfigKey == name);
                        if (tmpItem != null)
                        {
                            p.SetValue(result, tmpItem.ConfigValue);
                        }
                    }

                    // As in the advertisement cache, nothing is stored when the table is empty.
                    CacheHelper.Add("WebConfigs", result, 12 * 60 * 60);
                }
            }
            return result;
        }

        public void Remove()
        {
            CacheHelper.Remove("WebConfigs");
        }
    }
}
