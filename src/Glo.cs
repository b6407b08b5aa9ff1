/*
 * Exposes Web.config values as static properties, read through ConfigurationManager on every
 * access, so nothing is cached. A missing appSettings key gives null, while a missing "Active"
 * connection string makes dbo_ConnectionString throw NullReferenceException. Login and Default
 * show web_title and default_top, and OperationLog redirects to noaccess_url when access is
 * refused.
 */
using System.Configuration;


namespace TORNEBEX
{
    internal static class Glo
    {
        /// <summary>
        /// 数据连接，从Web.config中的connectionStrings节点中读取【name="Active"】字符串
        /// </summary>
        internal static string dbo_ConnectionString 
        { get { return ConfigurationManager.ConnectionStrings["Active"].ConnectionString; } }

        /// <summary>
        /// 写入到事件日志中的应用程序名称
        /// </summary>
        internal static string LogSource { get { return ConfigurationManager.AppSettings["LogSource"]; } }

        /// <summary>
        /// 系统顶部名称
        /// </summary>
        internal static string default_top { get { return ConfigurationManager.AppSettings["default_top"]; } }

        /// <summary>
        /// 标题栏文本
        /// </summary>
        internal static string web_title { get { return ConfigurationManager.AppSettings["web_title"]; } }

        /// <summary>
        /// 微信公众号开发中的AppID
        /// </summary>
        internal static string appid { get { return ConfigurationManager.AppSettings["appid"]; } }

        /// <summary>
        /// 微信公众号开发中的APPSECRET
        /// </summary>
        internal static string secret { get { return ConfigurationManager.AppSettings["secret"]; } }

        /// <summary>
        /// 功能操作无权限，跳转的页面
        /// </summary>
        internal static string noaccess_url { get { return ConfigurationManager.AppSettings["noaccess_url"]; } }

    }
}
