namespace MyWeb.Service
{
    //业务异常状态码
    public enum EnumBusinessExceptionStatusCode
    {
        /// <summary>
        /// 参数不合法
        /// </summary>
        BadRequest = 400,
    }
}
