namespace SimpleSql
{
    /// <summary>
    /// 排序规则
    /// </summary>
    public enum OrderDirection
    {
        /// <summary>
        /// 按字母顺序排序正序
        /// </summary>
        Asc,

        /// <summary>
        /// 按字母顺序排序倒序
        /// </summary>
        Desc
    }
}
