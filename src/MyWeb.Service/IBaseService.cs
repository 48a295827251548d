using SimpleSql;
using System;
using System.Collections.Generic;
using System.Data;

namespace MyWeb.Service
{
    /// <summary>
    /// 基础service接口
    /// </summary>
    public interface IBaseService
    {
        /// <summary>
        /// GetCurrentTime and the write methods take an optional transaction; QueryById,
        /// QueryByIds, PagedQuery and Query do not, so they cannot join one.
        /// </summary>
        DateTime GetCurrentTime(IDbTransaction transaction = null);

        /// <summary>
        /// 添加
        /// </summary>
        void Create<T>(T model, IDbTransaction transaction = null);

        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="model">修改对象，根据id修改</param>
        /// <param name="filters">其他字段筛选</param>
        /// <param name="ignoreNullPropertiesstring">是否忽略null值的属性</param>
        /// <returns></returns>
        int Update<T>(T model, object filters = null, bool ignoreNullPropertiesstring = false, IDbTransaction transaction = null);
        int Excute(string sql, object param = null, IDbTransaction transaction = null);
        /// <summary>
        /// Delete is driven by a Query filter, not by a model or id.
        /// </summary>
        void Delete<T>(Query query, IDbTransaction transaction = null);

        /// <summary>
        /// 根据主键ID查询
        /// </summary>
        T QueryById<T>(int? id);

        /// <summary>
        /// 根据主键IDs查询
        /// </summary>
        List<T> QueryByIds<T>(int?[] ids);

        List<T> PagedQuery<T>(Query query);


        /// <summary>
        ///  查询
        /// </summary> 
        List<T> Query<T>(Query query);
    }
}
