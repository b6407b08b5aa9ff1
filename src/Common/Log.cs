using System;
using System.Diagnostics;
using System.Web;

namespace TORNEBEX.Common
{
    //日志管理
    public class Log
    {

        public void WriteSysLog(string module, string msg)
        {
            string message = string.Format("模块：{0}\n描述：{1}", module, msg);

            // Every message is written to the event log as an error under the fixed source
            // "ZENVILOR".
            WriteEventLog("ZENVILOR", message);
        }


        /// <summary>
        /// 写异常日志
        /// </summary>
        /// <param name="EventName"></param>
        /// <param name="LogStr"></param>
        public   static void WriteEventLog(string EventName, string LogStr)
        {
            WriteEventLog(EventName, LogStr, EventLogEntryType.Error);
        }

        /// <summary>
        /// 写异常日志
        /// </summary>
        /// <param name="EventName"></param>
        /// <param name="LogStr"></param>
        public static void WriteEventLog(string EventName, string LogStr, EventLogEntryType LogType)
        {
            try
            {
                // Any failure, for example no right to create the event source, is ignored, so
                // logging never throws to the caller.
                EventLog.WriteEntry(EventName, LogStr, LogType);

            }
            catch (Exception)
            {
            }
        }
    }
}
