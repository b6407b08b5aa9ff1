/*
 * HTTP handler that carries out data-changing requests from the front end and writes a plain-text
 * result. It loads the signed-in user by numeric identity, seeds m_PagePara_Get with that user's
 * login name, adds the lower-cased query keys and dispatches on 'type'. Each branch checks
 * permission first, through a fixed function Id with isFunctionPass or through bits of the
 * getFunctionRight sum, and runs its worker only when allowed. The workers catch their own
 * exceptions and return false or an error JSON.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using TORNEBEX.BLL;


namespace TORNEBEX.Base
{
    /// <summary>
    /// SaveData 的摘要说明
    /// </summary>
    public class SaveData : IHttpHandler, IReadOnlySessionState, IRequiresSessionState
    {

        /// <summary>
        /// Seeded with "UserId" before the query keys are added. Query keys are lower-cased and the
        /// comparer is case-sensitive, so a 'userid' query key does not collide with it.
        /// </summary>
        Dictionary<string, string> m_PagePara_Get = new Dictionary<string, string>();

        public void ProcessRequest(HttpContext context)
        {
            // Returned unchanged when type is missing or unknown, or when permission is denied.
            string strR = "非法调用，不允许提交";
            // The identity name must parse as an int, and UserInfo(uid) throws when no User_Main
            // row has that Id.
            int uid = int.Parse(context.User.Identity.Name);//从用户Id
            UserInfo user = new UserInfo(uid);
            m_PagePara_Get.Add("UserId", user.UserId);
            foreach (string item in context.Request.QueryString.AllKeys)
            {
                m_PagePara_Get.Add(item.ToLower(), context.Request.QueryString[item]);
            }

            if (m_PagePara_Get.ContainsKey("type"))
            {
                switch (m_PagePara_Get["type"].ToLower())
                {
                    case "datagrid_display"://DataGrid的显示状态
                        strR = SaveDataGrid_Display(context).ToString().ToLower();
                        break;
                    case "datagrid_sort":
                        int funcRight = user.getFunctionRight(context.Request["funcid"]);//功能权限：新增1、删2、修4、排序8
                        // Sorting is allowed when bit 8 is set or when all four low bits are set.
                        // Example: 9 passes and 7 fails.
                        if (((funcRight >> 3) & 1) == 1
                            || (funcRight & 15).Equals(15))
                            strR = SaveDataGrid_Sort(context).ToString().ToLower();
                        break;
                    case "datagrid_remove":
                        funcRight = user.getFunctionRight(context.Request["funcid"]);//功能权限：新增1、删2、修4、排序8
                        // Deleting needs bit 2. Example: 6 passes and 5 fails.
                        if (((funcRight >> 1) & 1) == 1)
                            strR = SaveDataGrid_Remove(context).ToString().ToLower();
                        break;
                    case "datagrid_inipwd"://密码初始化为123456
                            // Password reset and password change are gated by fixed function Ids,
                            // not by the request's funcid.
                            if (user.isFunctionPass("900010070")) strR = SaveDataGrid_inipwd(context).ToString().ToLower();
                        break;
                    case "form_modipwd":
                        if (user.isFunctionPass("900100")) strR = SaveDataGrid_modipwd(context).ToString().ToLower();
                        break;
                    case "form_save":
                        funcRight = user.getFunctionRight(context.Request["funcid"]);//功能权限：新增1、删2、修4、排序8
                        // Append needs bit 1 and update needs bit 4. edittype must be present,
                        // because Equals is called on it.
                        if ((context.Request["edittype"].Equals("append") && (funcRight & 1) == 1)
                            || context.Request["edittype"]=="update" && (funcRight >> 2 & 1) == 1)
                            strR = SaveFormData(context).ToString().ToLower();
                        break;
                }
            }

            context.Response.ContentType = "text/plain";
            context.Response.Write(strR);
        }

        //保存DataGrid的显示状态
        private bool SaveDataGrid_Display(HttpContext context)
        {
            // Any exception, such as a missing 'state' value, is reported as false.
            try
            {
                sysUpdateDatabase sysUpdateDb = new sysUpdateDatabase();
                // The column is visible only when state is exactly "show"; any other value hides
                // it.
                sysUpdateDb.SaveItemDisplay(context.Request["collectid"], context.Request["fieldname"], context.Request["state"].Equals("show"));
                return true;
            }
            catch
            {
                return false;
            }
        }

        //保存DataGrid排序
        private bool SaveDataGrid_Sort(HttpContext context)
        {
            try
            {
                sysTable dbTable = new sysTable();
                // Swaps the order of rows id1 and id2 in the named table; a non-integer id makes
                // the method return false.
                dbTable.SortSwap(context.Request["table"], int.Parse(context.Request["id1"]),int.Parse(context.Request["id2"]));
                return true;
            }
            catch
            {
                return false;
            }
        }

        //保存DataGrid数据删除
        private string SaveDataGrid_Remove(HttpContext context)
        {
            string strReturn = "{\"success\":false,\"info\":\"数据提交出错！\"}";
            try
            {
                sysTable sysTable = new sysTable();
                string strInfo;
                // strInfo from DataRemoveRow is placed into the reply as is. A parse or removal
                // exception returns the fallback reply.
                bool bResult = sysTable.DataRemoveRow(context.Request["funcid"], int.Parse(context.Request["id"]), out strInfo);
                strReturn = @"{""succeed"":" + bResult.ToString().ToLower() + @",""info"":""" + strInfo + @"""}";
                return strReturn;
            }
            catch
            {
                return strReturn;
            }
        }

        //保存DataGrid数据密码初始化
        private string SaveDataGrid_inipwd(HttpContext context)
        {
            string strReturn = "{\"success\":false,\"info\":\"数据提交出错！\"}";
            try
            {
                UserInfo sysU = new UserInfo();
                // Resets the target row's password to a fixed initial value, which Save_inipwd
                // transforms before storing.
                bool saved = sysU.Save_inipwd(int.Parse(context.Request["id"]), "123456");
                strReturn = @"{""succeed"":" + saved.ToString().ToLower() + @",""info"":""密码初始化为：123456" + @"""}";
                return strReturn;
            }
            catch
            {
                return strReturn;
            }
        }

        //保存DataGrid数据密码修改
        private string SaveDataGrid_modipwd(HttpContext context)
        {
        
                string strReturn = "{\"success\":false,\"info\":\"数据提交出错！\"}";
                try
                {
                    // Checks run in order: pwd must equal rpwd, the captcha must match
                    // Session["ValidateCode"], and the old password must pass sys_Validate; only
                    // then is the new value written. A missing field or session value throws and
                    // returns the generic error.
                    string vCode = context.Request.Form["textValidateCode"];
                    if (context.Request.Form["pwd"] != context.Request.Form["rpwd"]) return "{\"success\":false,\"info\":\"密码与确认密码不一致！\"}";
                    if (vCode.ToLower() == context.Session["ValidateCode"].ToString().ToLower())
                    {
                        // Validation uses the login name kept in Session["UserId"], while the
                        // update targets the identity-name Id through the string overload of
                        // Save_inipwd.
                        UserInfo sysU = new UserInfo(context.Session["UserId"].ToString(), context.Request.Form["oldpwd"]);
                        if (sysU.sys_Validate)//口令是否正确检验
                        {
                            bool saved = sysU.Save_inipwd(context.User.Identity.Name, context.Request.Form["pwd"]);
                            strReturn = @"{""success"":" + saved.ToString().ToLower() + @",""info"":""成功！" + @"""}";
                        }
                        else
                            strReturn = "{\"success\":false,\"info\":\"失败，请检查原密码、验证码是否正确！\"}";
                    }
                    else
                    {
                        strReturn = "{\"success\":false,\"info\":\"失败，请检查原密码、验证码是否正确！\"}";
                    }

                    return strReturn;
                }
                catch
                {
                    return strReturn;
                }
                finally
                {
                    // Runs on every outcome, including the early mismatch return and exceptions,
                    // so each captcha value serves a single attempt.
                    context.Session.Remove("ValidateCode");
                }
        }

        //保存表单数据
        private string SaveFormData(HttpContext context)
        {
            try
            {
                sysTable sysT = new sysTable();

                Dictionary<string, string> formData = new Dictionary<string, string>();
                for (int i = 0; i < context.Request.Form.Count; i++)
                {
                    // Copies every posted field into a dictionary keyed by field name.
                    formData.Add(context.Request.Form.AllKeys[i], context.Request.Form[i]);
                }

                sysFunction sysFun = new sysFunction();
                // funcid, edittype, id and pid are read from the lower-cased query copy, so they
                // must arrive on the query string, not in the form.
                Dictionary<string, string> gridOptions = sysFun.getGridOptions(m_PagePara_Get["funcid"]);
                string strEditType = m_PagePara_Get["edittype"];
                bool isMainTable= sysT.IsMainTable(gridOptions["funtable"]);
                // Main-table entries and all updates are keyed by the row's own id; appends to a
                // non-main table pass pid instead.
                if (isMainTable || strEditType == "update")//如果是主表录入或是修改操作
                    return sysT.SaveFormData(m_PagePara_Get["edittype"],m_PagePara_Get["funcid"], isMainTable,int.Parse(m_PagePara_Get["id"]),formData);
                else
                    return sysT.SaveFormData(m_PagePara_Get["edittype"], m_PagePara_Get["funcid"], isMainTable, int.Parse(m_PagePara_Get["pid"]), formData);
                
            }
            catch
            {
                // Any failure returns this plain-text message rather than JSON.
                return "数据提交失败";
            }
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
