/*
 * Contract with a single Add method for storing a Log entry.
 */
using MyWeb.Models.Database;

namespace MyWeb.Service
{
    public interface ILogService
    {
        void Add(Log item);
    }
}
