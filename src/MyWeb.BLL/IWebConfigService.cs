/*
 * Declares one method that returns WebConfig records matching a WebConfigQuery filter.
 */
using MyWeb.Models.Database;
using System.Collections.Generic;

namespace MyWeb.BLL
{
    public interface IWebConfigService
    {
        IEnumerable<WebConfig> Query(WebConfigQuery query);
    }
}
