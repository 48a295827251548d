/*
 * Checks three WebForms pages over the Contents table. xUnit creates a new instance for each test,
 * so the constructor resets the table to six rows titled 1 to 6 before every one.
 */
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace MyWeb.Tests
{
    /// <summary>
    /// J45 WebForms页面：Contents的分页（每页4条，page从0开始，Id倒序）
    /// </summary>
    [Collection("Site")]
    public class WebFormsTests
    {
        public WebFormsTests()
        {
            SiteDb.Execute("DELETE FROM Contents");
            for (int i = 1; i <= 6; i++)
            {
                // Rows are inserted in order, so title 6 has the highest Id and is listed first.
                SiteDb.Execute("INSERT INTO Contents (Title, Content) VALUES (@t, @c)", new SqlParameter("@t", "标题" + i), new SqlParameter("@c", "内容" + i));
            }
        }

        [Fact]
        public void PagesShowTheRequestedPageOfContents()
        {
            var client = new SiteClient();
            var json = client.Get("/Default.aspx");
            // Default.aspx writes the JSON array ahead of the page markup, so only the text before
            // <!DOCTYPE is parsed; page 0 holds titles 6 down to 3.
            Assert.Equal(4, JArray.Parse(json.Substring(0, json.IndexOf("<!DOCTYPE"))).Count);
            Assert.Contains("\"Title\":\"标题6\"", json);
            Assert.Contains("\"Title\":\"标题3\"", json);
            Assert.DoesNotContain("标题2", json);

            // page=1 is the second page, holding the remaining titles 2 and 1 under a total of 6.
            var list = client.Get("/IList_Test.aspx?page=1");
            Assert.Contains("共6条", list);
            Assert.Contains("标题2</li>", list);
            Assert.Contains("标题1</li>", list);
            Assert.DoesNotContain("标题3", list);

            var script = client.Get("/Js_Test.aspx");
            // The script page embeds page 0 as a JavaScript array literal, and the regex capture
            // cuts it out.
            var rows = JArray.Parse(SiteClient.Find(script, "var contents = (\\[.*\\]);"));
            Assert.Equal(new[] { "标题6", "标题5", "标题4", "标题3" }, rows.Select(x => (string)x["Title"]).ToArray());
        }
    }
}
