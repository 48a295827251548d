/*
 * Maps the Contents table: an id, a title and a content string.
 */
namespace MyWeb.Model
{
    /// <summary>
    /// 内容
    /// </summary>
    [SimpleSql.DBTable("Contents")]
    public class Contents
    {
        public int? Id { get; set; }

        public string Title { get; set; }

        public string Content { get; set; }
    }
}
