/*
 * Returns a code table as JSON. codeid and codenone from the query string go to sysTable.jsonCode,
 * and its text is written as application/json. The identity name must be numeric, and both
 * parameters must be present. codenone must be true or false for bool.Parse, or the request
 * throws.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using DBHelper;
using TORNEBEX.Common;
using TORNEBEX.BLL;

namespace TORNEBEX.Utility
{
    /// <summary>
    /// 按代码编号返回代码表JSON
    /// </summary>
    public class codeHandler : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            Dictionary<string,string> GetPara = new Dictionary<string,string>();
            int uid = int.Parse(context.User.Identity.Name);
            string returnStr = "{\"success\":false}";
            foreach (string k in context.Request.QueryString.AllKeys)
            {
                GetPara.Add(k, context.Request.QueryString[k]);
            }
            sysTable tb = new sysTable();
            returnStr = tb.jsonCode(GetPara["codeid"],bool.Parse(GetPara["codenone"]));
            context.Response.ContentType = "application/json";
            context.Response.Write(returnStr);
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
