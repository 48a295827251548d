using Newtonsoft.Json;
using System.Web;

namespace MyWeb.Uploader
{
    /// <summary>
    /// Web编辑器上传处理的基类
    /// </summary>
    public abstract class Handler
    {
        protected Handler(HttpContext context)
        {
            Request = context.Request;
            Response = context.Response;
        }

        public HttpRequest Request { get; private set; }

        public HttpResponse Response { get; private set; }

        public abstract void Process();

        /// <summary>
        /// 以json写出结果
        /// </summary>
        protected void WriteJson(object response)
        {
            Response.ContentType = "application/json";
            Response.Write(JsonConvert.SerializeObject(response));
            Response.End();
        }
    }
}

namespace MyWeb.Uploader.Handlers
{
    /// <summary>
    /// 上传处理的json结果
    /// </summary>
    public class UploadResult<T>
    {
        public UploadResult(T message, bool success = false)
        {
            this.message = message;
            this.success = success;
        }

        public bool success { get; set; }

        public T message { get; set; }
    }
}
