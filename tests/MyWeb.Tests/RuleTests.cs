/*
 * Checks rules in SimpleSql and Common without going through the running site: Query paging
 * figures and the SQL they yield, ORDER BY building, ToSingular on plural names, the pagination
 * HTML helpers, and the hashing, truncation and e-mail helpers. Pagination reads the current
 * request, so it runs inside a throwaway application domain. FakeRequest, a MarshalByRefObject,
 * carries the call across that domain boundary.
 */
using Common;
using SimpleSql;
using SimpleSql.Extensions;
using System;
using System.IO;
using System.Web;
using Xunit;

namespace MyWeb.Tests
{
    /// <summary>
    /// SimpleSql和Common中分页、排序、加密、校验的规则
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// An empty subclass, so an instance with Query's defaults can be created.
        /// </summary>
        private class PageQuery : Query
        {
        }

        [Fact]
        public void QueryPagingFiguresAndPagedSql()
        {
            var query = new PageQuery();
            Assert.Equal(1, query.Page);
            Assert.Equal(20, query.PageSize);

            // Skip is (Page - 1) * PageSize: (3 - 1) * 10 = 20. PageCount rounds up: 21 rows at 10
            // per page need 3 pages, and 30 rows still need 3.
            query = new PageQuery { Page = 3, PageSize = 10, Count = 21 };
            Assert.Equal(20, query.Skip);
            Assert.Equal(3, query.PageCount);
            query.Count = 30;
            Assert.Equal(3, query.PageCount);
            // OFFSET takes Skip and FETCH NEXT takes PageSize.
            Assert.Equal(" OFFSET 20 ROWS FETCH NEXT 10 ROWS ONLY", query.GetPagedSql());
        }

        [Fact]
        public void OrderBySqlFollowsFieldsAndDirection()
        {
            var query = new PageQuery();
            // Without SetOrderBy, rows are ordered by Id descending.
            Assert.Equal(" ORDER BY [Id] DESC", query.GetOrderBySql());

            query.SetOrderBy("IsTop,Sort,Id");
            // Each comma-separated field is bracketed and given the direction in lower case.
            Assert.Equal(" ORDER BY [IsTop] desc,[Sort] desc,[Id] desc", query.GetOrderBySql());

            query.OrderDirection = OrderDirection.Asc;
            query.SetOrderBy("Sort]");
            // A closing bracket in a field name is doubled inside the brackets, so it cannot end
            // the identifier. With Asc, no direction word is written and only a trailing space
            // remains.
            Assert.Equal(" ORDER BY [Sort]]] ", query.GetOrderBySql());
        }

        [Fact]
        public void ToSingularTurnsArrayNamesIntoColumns()
        {
            var provider = new SqlServerDataProvider();
            // Strips plural endings: s, ies to y, and es after x. Status is kept as it is.
            Assert.Equal("Id", provider.ToSingular("Ids"));
            Assert.Equal("CategoryId", provider.ToSingular("CategoryIds"));
            Assert.Equal("Category", provider.ToSingular("Categories"));
            Assert.Equal("Key", provider.ToSingular("Keys"));
            Assert.Equal("Box", provider.ToSingular("Boxes"));
            Assert.Equal("Status", provider.ToSingular("Status"));
        }

        /// <summary>
        /// 在单独的应用程序域里模拟请求：System.Web一启动，Mono的ConfigurationManager就改读web配置，其他测试会读不到连接字符串
        /// </summary>
        private static string PaginationFor(string url, int page, int totalPage, bool manage = false)
        {
            // The new domain copies the current setup so it can load this assembly. Unloading it
            // in finally discards the System.Web state even when Pagination throws.
            var domain = AppDomain.CreateDomain("pagination", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // The object lives in the other domain; the proxy forwards the call there and
                // copies the string result back.
                var request = (FakeRequest)domain.CreateInstanceAndUnwrap(typeof(FakeRequest).Assembly.FullName, typeof(FakeRequest).FullName);
                return request.Pagination(url, page, totalPage, manage);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        public class FakeRequest : MarshalByRefObject
        {
            public string Pagination(string url, int page, int totalPage, bool manage)
            {
                // Builds a request from the url, with the query string minus its leading '?', so
                // the helpers see the current path and query through HttpContext.Current.
                HttpContext.Current = new HttpContext(new HttpRequest("", url, new Uri(url).Query.TrimStart('?')), new HttpResponse(new StringWriter()));
                return manage ? PaginationHelper.GetManagePagination(page, totalPage) : PaginationHelper.GetPagination(page, totalPage);
            }
        }

        [Fact]
        public void PaginationKeepsQueryAndMarksCurrentPage()
        {
            // A single page yields no HTML at all.
            Assert.Equal(string.Empty, PaginationFor("http://localhost/Articles", 1, 1));

            var html = PaginationFor("http://localhost/Articles/Search?wd=a&page=2", 2, 3);
            // The wd value is kept, Page is appended with &amp; escaping, page 2 is marked active,
            // and the arrows link to pages 1 and 3.
            Assert.Contains("href=\"/Articles/Search?wd=a&amp;Page=1\"><span aria-hidden=\"true\">&laquo;", html);
            Assert.Contains("class=\"page-item active\"><a class=\"page-link\" href=\"/Articles/Search?wd=a&amp;Page=2\">2</a>", html);
            Assert.Contains("Page=3\"><span aria-hidden=\"true\">&raquo;", html);

            html = PaginationFor("http://localhost/Manage/Articles", 1, 2, true);
            // The manage variant shows no previous arrow on page 1 of 2, and its page links keep
            // the path.
            Assert.DoesNotContain("&laquo;", html);
            Assert.Contains("href=\"/Manage/Articles?Page=2\">2</a>", html);
        }

        [Fact]
        public void SecretStringAndEmailHelpers()
        {
            Assert.Equal("e14fcd72fc01736928c70c08a0328de5", SecretHelper.MD5Encrypt("123456"));
            // SubString cuts to the length and appends the suffix only when the text is longer
            // than that length.
            Assert.Equal("abc...", StringHelper.SubString("abcdef", 3, "..."));
            Assert.Equal("abc", StringHelper.SubString("abc", 3, "..."));
            Assert.True(RegexHelper.IsEmail("admin@myweb.com"));
            Assert.False(RegexHelper.IsEmail("admin@"));
            Assert.False(RegexHelper.IsEmail("a b@myweb.example"));
        }
    }
}
