/*
 * Builds a ConfigInfo from WebConfig rows and caches it under WebConfigs; Remove clears it so the
 * next Query rebuilds it.
 */
using Common;
using MyWeb.Models;
using MyWeb.Models.Database;
using System.Linq;

namespace MyWeb.Service.Cache
{
    public class WebConfigCacheService : IWebConfigCacheService
    {
        private readonly IBaseService _baseService;

        public WebConfigCacheService(IBaseService baseService)
        {
            _baseService = baseService;
        }

        public ConfigInfo Query()
        {
            ConfigInfo result = CacheHelper.Get<ConfigInfo>("WebConfigs");
            if (result == null)
            {
                result = new ConfigInfo();
                var items = _baseService.Query<WebConfig>(new WebConfigQuery());
                // With no rows, an empty ConfigInfo is returned and nothing is cached.
                if (items.Any())
                {
                    // Each public property of ConfigInfo is matched by name to a row's ConfigKey
                    // and set from its ConfigValue. Properties with no row keep their default, and
                    // if keys repeat the first row wins.
                    foreach (var prop in result.GetType().GetProperties())
                    {
                        var name = prop.Name;
                        var item = items.FirstOrDefault(x => x.ConfigKey == name);
                        if (item != null)
                            prop.SetValue(result, item.ConfigValue);
                    }
                    CacheHelper.Add("WebConfigs", result, 43200);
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
