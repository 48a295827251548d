/*
 * Two exception types carry an integer StatusCode next to the message. Each takes either an
 * EnumBusinessExceptionStatusCode or a raw int, and the enum constructor casts the value to int
 * and delegates to the int constructor.
 */
using System;

namespace MyWeb.BLL
{
    /// <summary>
    /// 事务异常
    /// </summary>
    public class BusinessException : Exception
    {
        public BusinessException(EnumBusinessExceptionStatusCode statusCode, string message = null)
            : this((int)statusCode, message)
        {
        }
        /// <summary>
        /// A null message becomes an empty string before it reaches Exception, so Message is never
        /// null here.
        /// </summary>
        public BusinessException(int statusCode, string message = null)
            : base(message ?? string.Empty)
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; private set; }
    }
    /// <summary>
    /// 事务异常
    /// </summary>
    public class BusinessExceptionForAjax : Exception
    {
        public BusinessExceptionForAjax(EnumBusinessExceptionStatusCode statusCode, string message = null)
            : this((int)statusCode, message)
        {
        }
        public BusinessExceptionForAjax(int statusCode, string message = null)
            : base(message ?? string.Empty)
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; private set; }
    }
}
