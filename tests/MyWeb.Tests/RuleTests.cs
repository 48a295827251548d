using Common;
using SimpleSql;
using SimpleSql.Extensions;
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
        private class PageQuery : Query
        {
        }

        [Fact]
        public void QueryPagingFiguresAndPagedSql()
        {
            var query = new PageQuery();
            Assert.Equal(1, query.Page);
            Assert.Equal(20, query.PageSize);

            query = new PageQuery { Page = 3, PageSize = 10, Count = 21 };
            Assert.Equal(20, query.Skip);
            Assert.Equal(3, query.PageCount);
            query.Count = 30;
            Assert.Equal(3, query.PageCount);
            Assert.Equal(" OFFSET 20 ROWS FETCH NEXT 10 ROWS ONLY", query.GetPagedSql());
        }

        [Fact]
        public void OrderBySqlFollowsFieldsAndDirection()
        {
            var query = new PageQuery();
            Assert.Equal(" ORDER BY [Id] DESC", query.GetOrderBySql());

            query.SetOrderBy("IsTop,Sort,Id");
            Assert.Equal(" ORDER BY [IsTop] desc,[Sort] desc,[Id] desc", query.GetOrderBySql());

            query.OrderDirection = OrderDirection.Asc;
            query.SetOrderBy("Sort]");
            Assert.Equal(" ORDER BY [Sort]]] ", query.GetOrderBySql());
        }

        [Fact]
        public void ToSingularTurnsArrayNamesIntoColumns()
        {
            var provider = new SqlServerDataProvider();
            Assert.Equal("Id", provider.ToSingular("Ids"));
            Assert.Equal("CategoryId", provider.ToSingular("CategoryIds"));
            Assert.Equal("Category", provider.ToSingular("Categories"));
            Assert.Equal("Key", provider.ToSingular("Keys"));
            Assert.Equal("Box", provider.ToSingular("Boxes"));
            Assert.Equal("Status", provider.ToSingular("Status"));
        }

        [Fact]
        public void PaginationKeepsQueryAndMarksCurrentPage()
        {
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/Articles/Search?wd=a&page=2", "wd=a&page=2"), new HttpResponse(new StringWriter()));
            Assert.Equal(string.Empty, PaginationHelper.GetPagination(1, 1));

            var html = PaginationHelper.GetPagination(2, 3);
            Assert.Contains("href=\"/Articles/Search?wd=a&amp;Page=1\"><span aria-hidden=\"true\">&laquo;", html);
            Assert.Contains("class=\"page-item active\"><a class=\"page-link\" href=\"/Articles/Search?wd=a&amp;Page=2\">2</a>", html);
            Assert.Contains("Page=3\"><span aria-hidden=\"true\">&raquo;", html);

            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/Manage/Articles", ""), new HttpResponse(new StringWriter()));
            html = PaginationHelper.GetManagePagination(1, 2);
            // 留着HttpContext会让ConfigurationManager读web配置：其他测试读不到连接字符串
            HttpContext.Current = null;
            Assert.DoesNotContain("&laquo;", html);
            Assert.Contains("href=\"/Manage/Articles?Page=2\">2</a>", html);
        }

        [Fact]
        public void SecretStringAndEmailHelpers()
        {
            Assert.Equal("e10adc3949ba59abbe56e057f20f883e", SecretHelper.MD5Encrypt("123456"));
            Assert.Equal("abc...", StringHelper.SubString("abcdef", 3, "..."));
            Assert.Equal("abc", StringHelper.SubString("abc", 3, "..."));
            Assert.True(RegexHelper.IsEmail("admin@myweb.com"));
            Assert.False(RegexHelper.IsEmail("admin@"));
            Assert.False(RegexHelper.IsEmail("a b@myweb.example"));
        }
    }
}
