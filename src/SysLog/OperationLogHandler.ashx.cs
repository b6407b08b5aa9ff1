/*
 * Answers operation-log queries as JSON. ProcessRequest copies the query string, prepares a
 * default failure reply, and for func=loglist passes funcid, uid, start and end to LogList.
 * LogList repeats the 900600 permission check, then builds a parameterized filter and returns the
 * joined log rows through Converters.DataTableToJson. Errors in ProcessRequest go to the event
 * log, and the client still gets the default failure JSON.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using TORNEBEX.Common;
using TORNEBEX.BLL;
using DBHelper;
using Newtonsoft.Json.Linq;

namespace TORNEBEX.SysLog
{
    /// <summary>
    /// 操作日志数据处理
    /// </summary>
    public class OperationLogHandler : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            Dictionary<string, string> GetPara = new Dictionary<string, string>();
            foreach (string k in context.Request.QueryString.AllKeys)
            {
                GetPara.Add(k, context.Request.QueryString[k]);
            }
            JObject returnJson = new JObject();
            returnJson.Add("success", false);
            returnJson.Add("info", "未知错误");
            // The default reply is serialized up front, so it is what the client gets when func is
            // unknown or anything below throws.
            string returnStr = returnJson.ToString(Newtonsoft.Json.Formatting.None);
            try 
            {
                int uid = int.Parse(context.User.Identity.Name);
                // The GetPara indexer throws when a key is absent, so a request without func, or a
                // loglist request missing any of its four keys, ends in the catch.
                switch (GetPara["func"].ToLower())
                {
                    case "loglist":
                        returnStr = LogList(uid, GetPara["funcid"], GetPara["uid"], GetPara["start"], GetPara["end"]);
                        break;
                    default:
                        break;
                }
            }catch(Exception ex){
                BLL.Log.WriteEventLog("OperationLogHandler", ex.Message);
            }
            context.Response.ContentType = "application/json";
            context.Response.Write(returnStr);
        }

        /// <summary>
        /// 查询操作日志
        /// </summary>
        /// <param name="uid">操作人ID</param>
        /// <param name="funcid">功能编号（前缀匹配）</param>
        /// <param name="userid">被查询的用户ID</param>
        /// <param name="startDate">开始日期</param>
        /// <param name="endDate">结束日期（含当天）</param>
        /// <returns>JSON结果</returns>
        private string LogList(int uid, string funcid,string userid,string startDate,string endDate)
        {
            UserInfo user = new UserInfo(uid);
            string info;
            // Permission is checked here as well, independently of the check in OperationLog.aspx.
            if (!user.isFunctionPass("900600", out info))//验证功能权限
            {
                return "{\"success\":false,\"info\":\"" + info + "\"}";
            }
            else
            {
                try
                {
                    sqlHelper sqlH = new sqlHelper(Glo.dbo_ConnectionString);
                    List<SqlParameter> plist = new List<SqlParameter>();
                    string strWhere = "";
                    // Each filter is added only when it is given; the first one opens with where
                    // and later ones with and. An empty funcid skips the function filter.
                    if (funcid != "")
                    {
                        strWhere += strWhere == "" ? " where l.funid like @funid" : " and l.funid like @funid";
                        // funcid is a prefix, so 9006 matches every function id that starts with
                        // 9006.
                        plist.Add(new SqlParameter("funid", funcid + "%"));
                    }
                    int i;
                    // A uid that is not an integer is ignored rather than rejected, so rows for
                    // all users are listed.
                    if (int.TryParse(userid, out i))
                    {
                        strWhere += strWhere == "" ? " where l.uid=@uid" : " and l.uid=@uid";
                        plist.Add(new SqlParameter("uid", i));
                    }
                    DateTime dt1;
                    if (DateTime.TryParse(startDate, out dt1))
                    {
                        plist.Add(new SqlParameter("date1", dt1));
                        strWhere += (strWhere == "" ? " where" : " and") + " l.ctime>=@date1";
                    }
                    DateTime dt2;
                    if (DateTime.TryParse(endDate, out dt2))
                    {
                        // The end date is pushed forward one day and compared with <, so every
                        // time on the end day is included: an end of day D keeps rows before
                        // midnight at the start of D+1.
                        plist.Add(new SqlParameter("date2", dt2.AddDays(1)));
                        strWhere += (strWhere == "" ? " where" : " and") + " l.ctime<@date2";
                    }
                    // The inner joins drop log rows with no matching function or user. CONVERT
                    // style 20 formats ctime as yyyy-mm-dd hh:mi:ss.
                    string strSql = "select l.id,l.Funid funcid,f.FunName,u.UserName,l.explain,CONVERT(varchar,l.ctime,20) ctime from sys_Log l inner join sys_Function f on l.Funid=f.FunId inner join user_Main u on l.uid=u.Id" + strWhere;
                    DataTable dtblLog = sqlH.getDataTable(strSql,plist.ToArray());
                    return "{\"success\":true,\"data\":" + Converters.DataTableToJson(dtblLog) + "}";
                }
                catch (Exception e)
                {
                    // The exception message is written as a JSON string, so quotes in it are escaped.
                    return "{\"success\":false,\"info\":" + Newtonsoft.Json.JsonConvert.ToString(e.Message) + "}";
                }
            }
        }
        public bool IsReusable
        {
            get
            {
                // false means the handler instance is not reused for another request.
                return false;
            }
        }
    }
}
