/*
 * Declares a parameterless read of ConfigInfo and a matching parameterless Remove.
 */
using MyWeb.Models;

namespace MyWeb.BLL
{
    public interface IWebConfigCacheService
    {
        ConfigInfo Query();
        void Remove();
    }
}
