/*
 * Defines the site-wide tables, most of them paired with a query class that derives from
 * SimpleSql.Query. They cover key/value configuration, ad slots, front navigation, back-office
 * menus, slideshow images, friend links, user favorites, behaviors such as likes, and logs. Every
 * column property is nullable. Favorite and Behavior point at another record through a ReferenceId
 * plus an enum that names which kind of record it is.
 */
using System;

namespace MyWeb.Models.Database
{
    /// <summary>
    /// 站点配置
    /// </summary>
    [SimpleSql.DBTable("WebConfigs")]
    public class WebConfig
    {
        public int? Id { get; set; }

        public string ConfigKey { get; set; }

        /// <summary>
        /// The value is stored as a string whatever it means, so a numeric setting such as
        /// ConfigInfo.PostLvFrom comes back as text and has to be parsed by whoever reads it.
        /// </summary>
        public string ConfigValue { get; set; }
    }

    public class WebConfigQuery : SimpleSql.Query
    {
    }

    /// <summary>
    /// 广告
    /// </summary>
    [SimpleSql.DBTable("Advertisements")]
    public class Advertisement
    {
        public int? Id { get; set; }

        /// <summary>
        /// 广告位代码
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// 广告内容（html）
        /// </summary>
        public string AContent { get; set; }

        /// <summary>
        /// 是否启用
        /// </summary>
        public bool? IsEnable { get; set; }
    }

    public class AdvertisementQuery : SimpleSql.Query
    {
    }

    /// <summary>
    /// 前台导航
    /// </summary>
    [SimpleSql.DBTable("Navs")]
    public class Nav
    {
        public int? Id { get; set; }

        public string Name { get; set; }

        public string Url { get; set; }

        public int? Sort { get; set; }

        /// <summary>
        /// Nav, FlashImage and FriendLink use IsValid as their on/off flag, where Advertisement
        /// uses IsEnable. Only NavQuery and FlashImageQuery offer it as a filter; FriendLinkQuery
        /// does not.
        /// </summary>
        public bool? IsValid { get; set; }
    }

    public class NavQuery : SimpleSql.Query
    {
        public bool? IsValid { get; set; }
    }

    /// <summary>
    /// 后台菜单
    /// </summary>
    [SimpleSql.DBTable("Menus")]
    public class Menu
    {
        public int? Id { get; set; }

        public string Name { get; set; }

        public string Url { get; set; }

        public int? Sort { get; set; }
    }

    public class MenuQuery : SimpleSql.Query
    {
    }

    /// <summary>
    /// 幻灯片
    /// </summary>
    [SimpleSql.DBTable("FlashImages")]
    public class FlashImage
    {
        public int? Id { get; set; }

        /// <summary>
        /// 图片地址
        /// </summary>
        public string ImageUrl { get; set; }

        public int? Sort { get; set; }

        public bool? IsValid { get; set; }
    }

    public class FlashImageQuery : SimpleSql.Query
    {
        public bool? IsValid { get; set; }
    }

    /// <summary>
    /// 友情链接
    /// </summary>
    [SimpleSql.DBTable("FriendLinks")]
    public class FriendLink
    {
        public int? Id { get; set; }

        public string Name { get; set; }

        public string Url { get; set; }

        public int? Sort { get; set; }

        public bool? IsValid { get; set; }
    }

    public class FriendLinkQuery : SimpleSql.Query
    {
    }

    /// <summary>
    /// 收藏
    /// </summary>
    [SimpleSql.DBTable("Favorites")]
    public class Favorite
    {
        public int? Id { get; set; }

        public int? UserId { get; set; }

        /// <summary>
        /// 收藏对象Id
        /// </summary>
        public int? ReferenceId { get; set; }

        /// <summary>
        /// 收藏对象类型
        /// </summary>
        public EnumFavoriteReferenceType? ReferenceType { get; set; }

        /// <summary>
        /// 收藏对象是否已删除
        /// </summary>
        public bool? ReferenceIsDelete { get; set; }

        public DateTime? LastModifyTime { get; set; }
    }

    public class FavoriteQuery : SimpleSql.Query
    {
        public int? UserId { get; set; }

        public int? ReferenceId { get; set; }

        /// <summary>
        /// Article ids and post ids are both ints, so filtering by ReferenceId alone can match an
        /// article and a post that share an id. Set ReferenceType alongside it to pick out one
        /// item.
        /// </summary>
        public EnumFavoriteReferenceType? ReferenceType { get; set; }
    }

    /// <summary>
    /// 行为（点赞）
    /// </summary>
    [SimpleSql.DBTable("Behaviors")]
    public class Behavior
    {
        public int? Id { get; set; }

        public int? UserId { get; set; }

        public int? ReferenceId { get; set; }

        public EnumBehaviorReferenceType? ReferenceType { get; set; }

        /// <summary>
        /// EnumBehaviorType names only Zan, so Zan is the only named value this property can hold
        /// besides null.
        /// </summary>
        public EnumBehaviorType? Type { get; set; }
    }

    public class BehaviorQuery : SimpleSql.Query
    {
        public int? UserId { get; set; }

        public int? ReferenceId { get; set; }

        public EnumBehaviorReferenceType? ReferenceType { get; set; }

        public EnumBehaviorType? Type { get; set; }
    }

    /// <summary>
    /// 日志
    /// </summary>
    [SimpleSql.DBTable("Logs")]
    public class Log
    {
        /// <summary>
        /// Log carries only a type, a message and a URL. It has no timestamp or user column and no
        /// matching query class.
        /// </summary>
        public int? Id { get; set; }

        public EnumLogType? Type { get; set; }

        public string Message { get; set; }

        public string Url { get; set; }
    }
}
