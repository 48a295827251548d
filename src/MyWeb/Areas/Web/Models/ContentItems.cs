/*
 * Holds the images and the heading tree pulled from content for display.
 */
using System.Collections.Generic;

namespace MyWeb.Areas.Web.Models
{
    /// <summary>
    /// 内容中的图片
    /// </summary>
    public class ImageItem
    {
        public int Id { get; set; }
        public string Alt { get; set; }
        public string Src { get; set; }
    }

    /// <summary>
    /// 内容目录（h2、h3）
    /// </summary>
    public class ContentItem
    {
        public ContentItem()
        {
            // Children starts as an empty list, so headings can be appended without a null check;
            // a leaf heading simply keeps the list empty.
            Children = new List<ContentItem>();
        }

        public string Id { get; set; }
        public string Text { get; set; }
        public List<ContentItem> Children { get; set; }
    }
}
