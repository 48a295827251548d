/*
 * Codes for business errors; InvalidParameter has the value 400.
 */
namespace MyWeb.BLL
{
    public enum EnumBusinessExceptionStatusCode
    {
        /// <summary>
        /// 无效的参数
        /// </summary>
        InvalidParameter = 400
    }
}
