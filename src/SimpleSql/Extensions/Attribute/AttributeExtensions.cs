/*
 * Maps reflected types and properties to database table and column names taken from
 * DBTableAttribute and DBColumnAttribute, searching inherited attributes too.
 */
using System;
using System.Reflection;

namespace SimpleSql.Extensions
{
    /// <summary>
    /// Attribute 操作
    /// </summary>
    public static class AttributeExtensions
    {
        public static string GetTableName(this MemberInfo type)
        {
            if (type.IsDefined(typeof(DBTableAttribute), true))
            {
                return type.GetCustomAttribute<DBTableAttribute>().Name;
            }

            else
            {
                // Tables get no fallback: a type without DBTableAttribute throws instead of using
                // its own name.
                throw new Exception("表名不能为空");
            }
        }


        public static string GetColumnName(this PropertyInfo prop)
        {
            if (prop.IsDefined(typeof(DBColumnAttribute), true))
            {
                return prop.GetCustomAttribute<DBColumnAttribute>().Name;
            }
            else
            {
                // An unmarked property uses its own name as the column name.
                return prop.Name;
            }
        }
    }
}
