/*
 * Holds the content string for each ad slot, one property per slot across the head, navigation,
 * sidebars, lists, articles, posts and forum pages. Every property is a plain settable string with
 * no default.
 */
namespace MyWeb.Models
{
    /// <summary>
    /// 各广告位的广告内容（来自Advertisements表，按Code）
    /// </summary>
    public class AdvertisementInfo
    {
        /// <summary>
        /// A slot that is never assigned stays null, so views have to handle null as well as empty
        /// content.
        /// </summary>
        public string HtmlHead { get; set; }

        public string NavBottom { get; set; }

        public string UserRightTop { get; set; }

        public string UserRightBottom { get; set; }

        public string RightTop { get; set; }

        public string RightBottom { get; set; }

        public string ContentTop { get; set; }

        public string ContentBottom { get; set; }

        public string ListTop { get; set; }

        public string ListBottom { get; set; }

        public string HomeListTop { get; set; }

        public string HomeListBottom { get; set; }

        public string PostTop { get; set; }

        public string PostBottom { get; set; }

        public string PostsTop { get; set; }

        public string PostsBottom { get; set; }

        public string ForumsRightTop { get; set; }

        public string ForumsRightBottom { get; set; }

        public string ForumsBottom { get; set; }
    }
}
