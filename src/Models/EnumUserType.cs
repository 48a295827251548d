using System.ComponentModel;

namespace MyWeb.Models
{
    /// <summary>
    /// 用户类型
    /// </summary>
    public enum EnumUserType
    {
        /// <summary>
        /// 普通会员
        /// </summary>
        [Description("普通会员")]
        Normal = 1,

        /// <summary>
        /// 作家
        /// </summary>
        [Description("作家")]
        作家 = 2,

        /// <summary>
        /// 管理员
        /// </summary>
        [Description("管理员")]
        管理员 = 3,

        /// <summary>
        /// 超级管理员
        /// </summary>
        [Description("超级管理员")]
        ADMINISTRATOR_SUPER = 4
    }
}
