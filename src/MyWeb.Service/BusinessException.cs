/*
 * Two exception types each carry an integer status code alongside the message. Each has an enum
 * overload that casts the enum to the integer constructor, and a null message is stored as an
 * empty string.
 */
using System;

namespace MyWeb.Service
{
    /// <summary>
    /// 业务异常类，当检测到未处理的异常类型为该类型时，会返回包含异常代号和错误描述的错误信息返回给调用者
    /// </summary>
    public class BusinessException : Exception
    {
        public BusinessException(EnumBusinessExceptionStatusCode statusCode, String message = null)
            : this((Int32)statusCode, message)
        {

        }

        public BusinessException(Int32 statusCode, String message = null)
            : base(message ?? String.Empty)
        {
            this.StatusCode = statusCode;
        }

        public Int32 StatusCode { get; private set; }
    }

    /// <summary>
    /// This type has the same status-code pattern but does not derive from BusinessException, so a
    /// catch for one does not catch the other.
    /// </summary>
    public class BusinessExceptionForAjax : Exception
    {
        public Int32 StatusCode { get; private set; }
        public BusinessExceptionForAjax(EnumBusinessExceptionStatusCode statusCode, String message = null)
            : this((Int32)statusCode, message)
        {

        }

        public BusinessExceptionForAjax(Int32 statusCode, String message = null)
            : base(message ?? String.Empty)
        {
            this.StatusCode = statusCode;
        }
    }
}
