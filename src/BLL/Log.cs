/*
 * Records query and feature usage in database tables and writes error messages to the Windows
 * event log. The database methods build parameterized inserts and swallow exceptions, so logging
 * does not interrupt the caller. The public WriteEventLog overloads format a module and a message
 * and all pass into the private overload. That overload writes an Error entry only when the event
 * source is already registered.
 */
using System;
using System.Diagnostics;

using MySql.Data.MySqlClient;
using DBHelper;

namespace TORNEBEX.BLL
{
    public class Log
    {
        /// <summary>
        /// Each name is used through ToString as the event log source, so it must match a source
        /// registered on the machine.
        /// </summary>
        public enum SourceType
        {
            /// <summary>
            /// Pc 端项目错误日志
            /// </summary>
            ERP_WEB,
            /// <summary>
            /// 微信端项目错误日志
            /// </summary>
            ERP_WX
        }

        /// <summary>
        /// 查询记录
        /// </summary>
        public bool AppendQuery(int uid, int FileId, string IPAddress, string QueryOperate, string QueryDescribe)
        {
            // Returns the helper's result for the insert, or false when building or running it
            // throws. Unlike FunctionLog, this is an instance method that reports failure.
            try
            {
                sqlHelper sqlhelper = new sqlHelper(Glo.dbo_ConnectionString);
                System.Data.SqlClient.SqlParameter[] parameters = {
    				new System.Data.SqlClient.SqlParameter("uid", uid),
					new System.Data.SqlClient.SqlParameter("Fileid", FileId),
					new System.Data.SqlClient.SqlParameter("IPAddress", IPAddress),
					new System.Data.SqlClient.SqlParameter("QueryOperate", QueryOperate),
					new System.Data.SqlClient.SqlParameter("QueryDescribe", QueryDescribe)};
                string strSql = "Insert Into LogQuery (uid,Fileid,IPAddress,QueryOperate,QueryDescribe) Values (@uid,@Fileid,@IPAddress,@QueryOperate,@QueryDescribe)";

                return sqlhelper.execNonQuery(strSql, parameters);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 功能使用记录
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="Funid"></param>
        /// <param name="explain"></param>
        public static void FunctionLog(int uid, string Funid, string explain)
        {
            // Failures are swallowed and nothing is returned, so a missing log row is never
            // reported to the caller.
            try
            {
                sqlHelper sqlhelper = new sqlHelper(Glo.dbo_ConnectionString);
                System.Data.SqlClient.SqlParameter[] parameters = {
    				new System.Data.SqlClient.SqlParameter("uid", uid),
					new System.Data.SqlClient.SqlParameter("funid", Funid),
					new System.Data.SqlClient.SqlParameter("explain", explain)};
                string strSql = "INSERT INTO sys_Log (uid,funid,explain) VALUES (@uid,@funid,@explain)";

                sqlhelper.execNonQuery(strSql, parameters);
            }
            catch
            {

            }
        }
        /// <summary>
        /// 操作控制台事件日志，默认为错误日志属性
        /// </summary>
        /// <param name="module">模块</param>
        /// <param name="msg">信息</param>
        public static void WriteEventLog(string module, string msg)
        {
            // Puts the labelled module on the first line and the labelled message on the second,
            // and always logs under the ERP_WEB source as an Error.
            WriteEventLog(SourceType.ERP_WEB,
                                                    string.Format("模块：{0}{1}错误：{2}", module, System.Environment.NewLine, msg),
                                                    EventLogEntryType.Error);
        }

        /// <summary>
        /// 操作控制台事件日志
        /// </summary>
        /// <param name="title">模块</param>
        /// <param name="msg">信息</param>
        public static void WriteEventLog(SourceType source, string title, string msg)
        {
            WriteEventLog(source,
                                                    string.Format("模块：{0}{1}错误：{2}", title, System.Environment.NewLine, msg),
                                                    EventLogEntryType.Error);
        }

        /// <summary>
        /// WEB控制台事件日志，默认为错误日志属性
        /// </summary>
        /// <param name="logMsg">信息</param>
        public static void WriteEventLog(string logMsg)
        {
            // Passes the text unchanged, with no module label.
            WriteEventLog(SourceType.ERP_WEB, logMsg, EventLogEntryType.Error);
        }

        /// <summary>
        /// When the source is not registered, nothing is written and no error is raised, so entries
        /// are silently dropped on machines without that source.
        /// </summary>
        private static void WriteEventLog(SourceType source, string logMsg, EventLogEntryType LogType)
        {
            // 本地信息日志是否存在测试项目,如果存在则写入信息日志
            if (EventLog.SourceExists(source.ToString()))
                EventLog.WriteEntry(source.ToString(), logMsg, LogType);
        }

    }
}
