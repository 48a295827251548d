/*
 * Contract for the cached ConfigInfo, read with Query and cleared with Remove.
 */
using MyWeb.Models;

namespace MyWeb.Service
{
    public interface IWebConfigCacheService
    {
        ConfigInfo Query();

        void Remove();
    }
}
