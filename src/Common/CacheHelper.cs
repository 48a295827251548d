using System;
using System.Collections.Generic;
using System.Web;

namespace Common
{
    public class CacheHelper
    {
        /// <summary>
        /// 读取缓存中数据
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static T Get<T>(string key)
        {
            // A missing key gives default(T); an entry of another type throws
            // InvalidCastException.
            return (T)(HttpRuntime.Cache.Get(key) ?? default(T));
        }

        /// <summary>
        /// 添加到缓存中
        /// </summary>
        /// <param name="key"></param>
        /// <param name="sec"></param>
        /// <param name="obj"></param>
        public static void Add(string key,object obj, int sec)
        {
            // Expires sec seconds from now regardless of reads; Insert replaces any entry already
            // under key.
            HttpRuntime.Cache.Insert(key, obj, null, System.DateTime.Now.AddSeconds(sec), System.Web.Caching.Cache.NoSlidingExpiration);
        }

        /// <summary>
        /// 清除缓存
        /// </summary>
        public static void Remove(string key)
        {
            HttpRuntime.Cache.Remove(key);
        }

    }

}
