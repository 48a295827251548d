namespace MyWeb.Models
{
    /// <summary>
    /// 站点配置（属性名即WebConfigs表的ConfigKey）
    /// </summary>
    public class ConfigInfo
    {
        /// <summary>
        /// 站点名称
        /// </summary>
        public string SiteName { get; set; }

        /// <summary>
        /// 站点地址
        /// </summary>
        public string SiteAddress { get; set; }

        /// <summary>
        /// Logo
        /// </summary>
        public string Logo { get; set; }

        /// <summary>
        /// 版权信息
        /// </summary>
        public string Copyright { get; set; }

        /// <summary>
        /// 首页描述
        /// </summary>
        public string MetaDescription { get; set; }

        /// <summary>
        /// 首页关键字
        /// </summary>
        public string MetaKeywords { get; set; }

        /// <summary>
        /// 发帖所需最低等级
        /// </summary>
        public string PostLvFrom { get; set; }
    }
}
