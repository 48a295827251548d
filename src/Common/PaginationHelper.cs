/*
 * Builds HTML pager markup for the current request, in two Bootstrap-style variants and one layui
 * variant. Each method takes the current path and query, turns its Page value into a {0}
 * placeholder, HTML-attribute-encodes the result, and then fills that placeholder with a page
 * number for each link through AppendFormat. Nothing is rendered when there is at most one page.
 * All three read HttpContext.Current, so they only work while a web request is being handled.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace Common
{
    public class PaginationHelper
    {
        /// <summary>
        /// Emits a previous link, a window of up to seven numbered links around page, and a next
        /// link, with the current page marked active.
        /// </summary>
        public static string GetManagePagination(int page, int totalPage)
        {
            // 如果总页面只是一页还是不显示分页
            if (totalPage <= 1)
                return string.Empty;

            string url = HttpContext.Current.Request.Url.PathAndQuery;//获取当前页面请求的url包括查询参数

            // Matching ignores case and replaces every match, so "/list?page=4&x=1" becomes
            // "/list?Page={0}&x=1".
            Regex myRegex = new Regex("Page=\\d+", RegexOptions.IgnoreCase);
            if (myRegex.IsMatch(url))
                url = myRegex.Replace(url, "Page={0}");//查找并用大括号替换
            else if (url.Contains("?"))
                url = url + "&Page={0}";//这是当Page=不存在的情况
            else
                url = url + "?Page={0}";//这是没有任何url查询参数的情况 

            // Encoding runs after the placeholder is inserted; braces pass through unchanged while
            // & becomes &amp; inside the href.
            url = HttpUtility.HtmlAttributeEncode(url);

            // 开始编写分页序列
            StringBuilder htmlStr = new StringBuilder();
            htmlStr.Append("<ul class=\"pagination\">");
            // 编写上一个页码
            if (page > 1)
                htmlStr.AppendFormat("<li class=\"page-item\"><a class=\"page-link\" aria-label=\"Previous\" href=\"" + url + "\"><span aria-hidden=\"true\">&laquo;</span></a></li>", page - 1);
            // Positions that fall outside 1 to totalPage are skipped rather than shifted, so near
            // either end fewer than seven numbers appear.
            for (int i = 0; i < 7; i++)
            {
                // The window runs from page-3 to page+3; for page 2 of 4 it gives -1 to 5, of
                // which only 1 to 4 are kept.
                int _p = page - 3 + i;
                if (_p > 0 && _p <= totalPage) //页数为循环的页码，高亮显示
                {
                    htmlStr.AppendFormat("<li " + (_p == page ? "class=\"page-item active\"" : "class=\"page-item\"") + "><a class=\"page-link\" href=\"" + url + "\">{0}</a></li>", _p);
                }
            }
            //编写下一个页码
            if (page < totalPage)
                htmlStr.AppendFormat("<li class=\"page-item\"><a class=\"page-link\" aria-label=\"Next\" href=\"" + url + "\"><span aria-hidden=\"true\">&raquo;</span></a></li>", page + 1);
            //bootstrap需要添加ul的封闭标签
            htmlStr.Append("</ul>");
            return htmlStr.ToString();
        }
        /// <summary>
        /// Produces the same markup as GetManagePagination, except that the list also carries the
        /// mt-3 class.
        /// </summary>
        public static string GetPagination(int page, int totalPage)
        {
            // 如果总页面只是一页还是不显示分页
            if (totalPage <= 1)
                return string.Empty;

            string url = HttpContext.Current.Request.Url.PathAndQuery;//获取当前页面请求的url包括查询参数

            Regex myRegex = new Regex("Page=\\d+", RegexOptions.IgnoreCase);
            if (myRegex.IsMatch(url))
                url = myRegex.Replace(url, "Page={0}");//查找并用大括号替换
            else if (url.Contains("?"))
                url = url + "&Page={0}";//这是当Page=不存在的情况
            else
                url = url + "?Page={0}";//这是没有任何url查询参数的情况 

            url = HttpUtility.HtmlAttributeEncode(url);

            // 开始编写分页序列
            StringBuilder htmlStr = new StringBuilder();
            htmlStr.Append("<ul class=\"pagination mt-3\">");
            // 编写上一个页码
            if (page > 1)
                htmlStr.AppendFormat("<li class=\"page-item\"><a class=\"page-link\" aria-label=\"Previous\" href=\"" + url + "\"><span aria-hidden=\"true\">&laquo;</span></a></li>", page - 1);
            for (int i = 0; i < 7; i++)
            {
                int _p = page - 3 + i;
                if (_p > 0 && _p <= totalPage) //页数为循环的页码，高亮显示
                {
                    htmlStr.AppendFormat("<li " + (_p == page ? "class=\"page-item active\"" : "class=\"page-item\"") + "><a class=\"page-link\" href=\"" + url + "\">{0}</a></li>", _p);
                }
            }
            //编写下一个页码
            if (page < totalPage)
                htmlStr.AppendFormat("<li class=\"page-item\"><a class=\"page-link\" aria-label=\"Next\" href=\"" + url + "\"><span aria-hidden=\"true\">&raquo;</span></a></li>", page + 1);
            //bootstrap需要添加ul的封闭标签
            htmlStr.Append("</ul>");
            return htmlStr.ToString();
        }

        /// <summary>
        /// Renders layui markup: a previous link, up to two numbers before and after the current
        /// page, then a next link; at either end the previous or next link is disabled and points
        /// nowhere.
        /// </summary>
        public static string GetLayUiPagination(int page, int totalPage)
        {
            // 如果总页面只是一页还是不显示分页
            if (totalPage <= 1)
                return string.Empty;

            string url = HttpContext.Current.Request.Url.PathAndQuery;//获取当前页面请求的url包括查询参数

            Regex myRegex = new Regex("Page=\\d+", RegexOptions.IgnoreCase);
            if (myRegex.IsMatch(url))
                url = myRegex.Replace(url, "Page={0}");//查找并用大括号替换
            else if (url.Contains("?"))
                url = url + "&Page={0}";//这是当Page=不存在的情况
            else
                url = url + "?Page={0}";//这是没有任何url查询参数的情况 

            url = HttpUtility.HtmlAttributeEncode(url);

            // 开始编写分页序列
            StringBuilder htmlStr = new StringBuilder();
            htmlStr.Append("<div class=\"layui-box layui-laypage layui-laypage-molv\">");
            // 编写上一个页码
            if (page - 1 == 0)
                htmlStr.AppendFormat("<a href=\"javascript:;\" class=\"layui-laypage-prev layui-disabled\" data-page=\"{0}\">上一页</a>", page - 1);
            // From page 2 onward the previous link is live and targets page-1, for example page 3
            // gives a previous link to 2.
            if (page - 1 > 0)
                htmlStr.AppendFormat("<a href=\"" + url + "\" class=\"layui-laypage-prev\" data-page=\"{0}\">上一页</a>", page - 1);
            if (page - 2 > 0)
                htmlStr.AppendFormat("<a href=\"" + url + "\" data-page=\"{0}\">{0}</a>", page - 2);
            if (page - 1 > 0)
                htmlStr.AppendFormat("<a href=\"" + url + "\" data-page=\"{0}\">{0}</a>", page - 1);
            // The current page is written as plain text inside a span, never as a link.
            htmlStr.AppendFormat("<span class=\"layui-laypage-curr\"><em class=\"layui-laypage-em\" style=\"background-color:#1E9FFF;\"></em><em>{0}</em></span>", page);

            if (page + 1 <= totalPage)
                htmlStr.AppendFormat("<a href=\"" + url + "\" data-page=\"{0}\">{0}</a>", page + 1);
            if (page + 2 <= totalPage)
                htmlStr.AppendFormat("<a href=\"" + url + "\" data-page=\"{0}\">{0}</a>", page + 2);
            //编写下一个页码
            if (page + 1 <= totalPage)
                htmlStr.AppendFormat("<a href=\"" + url + "\" class=\"layui-laypage-next\" data-page=\"{0}\">下一页</a>", page + 1);
            // On the last page the disabled next link still carries page+1 in data-page, for
            // example 6 when totalPage is 5.
            if (page + 1 > totalPage)
                htmlStr.AppendFormat("<a href=\"javascript:;\" class=\"layui-laypage-next layui-disabled\" data-page=\"{0}\">下一页</a>", page + 1);
            htmlStr.Append("</div>");
            return htmlStr.ToString();
        }

    }
}
