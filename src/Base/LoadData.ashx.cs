/*
 * HTTP handler that answers front-end data requests with text, choosing its work by the
 * query-string 'type'. Query keys are copied lower-cased into m_PagePara_Get, while several
 * branches read raw values straight from context.Request. Permissions go through UserInfo:
 * isFunctionPass gates page options and grid data, and the bit sum from getFunctionRight gates
 * edit forms. sysFunction supplies grid metadata and sysTable supplies data, which
 * Converters.ToJson serializes and some paths wrap in hand-built JSON. A branch that produces
 * nothing leaves the default {"success":false} body.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using TORNEBEX.BLL;
using TORNEBEX.Common;
using System.Data;
using MySql.Data.MySqlClient;

namespace TORNEBEX.Base
{
    /// <summary>
    /// LoadData 的摘要说明
    /// </summary>
    public class LoadData : IHttpHandler
    {
        /// <summary>
        /// Filled once per request. IsReusable returns false, so each request gets a new handler
        /// and keys do not carry over. Add throws if two query keys differ only by case.
        /// </summary>
        private Dictionary<string, string> m_PagePara_Get = new Dictionary<string, string>();

        public void ProcessRequest(HttpContext context)
        {
            UserInfo sysUser = new UserInfo();
            sysFunction sysFun = new sysFunction();
            
            foreach (string item in context.Request.QueryString.AllKeys)
            {
                m_PagePara_Get.Add(item.ToLower(), context.Request.QueryString[item]);
            }


            string res = "{\"success\":false}";
            // A missing 'type' key throws KeyNotFoundException; an unknown type leaves the default
            // response.
            switch (m_PagePara_Get["type"].ToLower())
            {
            case "theme":
                    // The identity name is parsed as the numeric user Id.
                    res = getTheme(int.Parse(context.User.Identity.Name));
                    break;
                case "themelist":
                    res = getThemeList(int.Parse(context.User.Identity.Name));
                    break;
                case "pageoptions"://加载页面选项（包含页面功能及数据网格选项）
                    // A denied user gets a JavaScript redirect snippet instead of JSON.
                    if (sysUser.isFunctionPass(context.Request["funcid"]))
                    res = jsonPageOption(context.Request["funcid"], context.User.Identity.Name);
                    else
                    res = "location.href = '/NoAccess.html'";
                    break;
                case "editform"://加载表单选项
                    int nr = sysUser.getFunctionRight(context.Request["funcid"]);
                // Append needs bit 1 and update needs bit 4 of the rights sum. Example: 5 allows
                // both, 1 allows only append. Other edit types leave the default response.
                if ((context.Request["edittype"] == "append" && (nr & 1) == 1) || (context.Request["edittype"] == "update" && (nr & 4) == 4))
                {
                    Dictionary<string, string> gridOptions = sysFun.getGridOptions(context.Request["funcid"]);
                    res = jsonEditForm(context.Request["edittype"], gridOptions["funtable"], context.Request["id"]);
                }
                break;
                case "data":
                    // The requested table must equal the function's own table by exact string
                    // comparison. A missing 'table' query key throws.
                    if (sysUser.isFunctionPass(context.Request["funcid"]) && sysFun.getFunTable(context.Request["funcid"]) == m_PagePara_Get["table"])
                    res = jsonDataGrid(m_PagePara_Get["table"]);
                    break;
                case "pagedata":
                    if (sysUser.isFunctionPass(context.Request["funcid"]))
                    {
                        res = jsonDataGrid(context, context.Request["funcid"], context.Request["pid"], context.Request["order"], context.Request["pageNumber"], context.Request["pageSize"]);
                    }
                    else
                    {
                        res = "location.href = '/Warning.html'";
                    }
                    break;
                case "getcode":
                    // Only codenone=true passes true; an absent key or any other value passes
                    // false.
                    if (m_PagePara_Get.ContainsKey("codenone"))
                        res = jsonTree(m_PagePara_Get["codeid"], m_PagePara_Get["codenone"] == "true");
                    else
                        res = jsonTree(m_PagePara_Get["codeid"], false);
                    break;
                case "code":
                    // Presence is tested on the lower-cased copy, but codeid and code are read
                    // directly from the request.
                    if (m_PagePara_Get.ContainsKey("code"))
                        res = jsonTree(context.Request["codeid"], context.Request["code"]);
                    else
                        res = jsonTree(context.Request["codeid"], false);
                    break;
            }
            context.Response.ContentType = "text/plain";
            context.Response.Write(res);
        }
        private string jsonDataGrid(string strTable)
        {
            sysTable dbTable = new sysTable();
            return Converters.ToJson(dbTable.TableData(strTable));
        }

        /// <summary>
        /// Chooses a paging query by gridtype. 10 gives plain pages, 20 adds titlecols, and 30
        /// filters on the table's parent field equal to pid. Any other type filters by pid only
        /// when pid is an empty string. pageNumber, pageSize and any pid used must parse as
        /// integers, or int.Parse throws.
        /// </summary>
        private string jsonDataGrid(HttpContext context, string FuncId, string pid, string order, string pageNumber, string pageSize)
        {
            //DataGrid的数据加载及翻页功能
            sysTable dbTable = new sysTable();
            sysFunction sysFun = new sysFunction();

            Dictionary<string, string> gridOptions = sysFun.getGridOptions(FuncId);
            int TotalNum;
            DataTable dt;
            string strTable = sysFun.getFunTable(FuncId);
            switch (gridOptions["gridtype"])
            {
                case "10"://10 无层级 tree
                    dt = dbTable.PageData(strTable, "", order, int.Parse(pageNumber), int.Parse(pageSize), out TotalNum);
                    break;
                case "20"://20 单位本身为树形结构 treetable
                    dt = dbTable.PageData(strTable, "", order, gridOptions["titlecols"], int.Parse(pageNumber), int.Parse(pageSize), out TotalNum);
                    break;
                case "30":
                    MySqlParameter[] myPara = new MySqlParameter[]{
                        new MySqlParameter("pid",int.Parse(pid))
                    };
                    dt = dbTable.PageData(strTable, string.Format("{0}=@pid", dbTable.getParentField(strTable)), order, gridOptions["titlecols"], int.Parse(pageNumber), int.Parse(pageSize), out TotalNum, myPara);
                    break;
                default://10 无层级 tree
                    if (pid == "")
                    {
                        dt = dbTable.PageData(strTable, "", order, int.Parse(pageNumber), int.Parse(pageSize), out TotalNum);
                    }
                    else
                    {
                        // myPara was declared in the "30" section. All switch sections share one
                        // scope in C#, so it is assigned here without a new declaration.
                        myPara = new MySqlParameter[]{
                            new MySqlParameter("pid",int.Parse(pid))
                        };
                        dt = dbTable.PageData(strTable, string.Format("{0}=@pid", dbTable.getParentField(strTable)), order, "", int.Parse(pageNumber), int.Parse(pageSize), out TotalNum, myPara);
                    }
                    
                    break;
            }
            string jsonResult = Converters.ToJson(dt);
            // TotalNum is the full count from PageData, not the page size. Example: 42 rows with a
            // page of 10 gives {"total":42,"data":[ten rows]}.
            jsonResult = @"{""total"":" + TotalNum.ToString() + @",""data"":" + jsonResult + "}";
            return jsonResult;
        }
        private string jsonTree(string CodeId, bool none = false)
        {
            sysTable sysT = new sysTable();
            return sysT.jsonCode(CodeId, none);
        }
        private string jsonTree(string CodeId, string Code)
        {
            sysTable sysT = new sysTable();
            return sysT.jsonCode(CodeId, Code, false);
        }

        #region EasyUI
        /// <summary>
        /// Joins toolbar, columns, grid type and rights number into one object with single-quoted
        /// keys. gridtype and rightNum are inserted unquoted, as numbers.
        /// </summary>
        private string jsonPageOption(string FuncId, string strUserName)
        {
            sysFunction sysFun = new sysFunction();
            sysTable sysTable = new sysTable();
            UserInfo sysUser = new UserInfo();
            //Toolbar
            string strToolbar = sysFun.getToolbarString(FuncId, strUserName);

            //主要用于datagrid
            Dictionary<string, string> gridOptions = sysFun.getGridOptions(FuncId);
            string strTable = sysFun.getFunTable(FuncId);
            // Rights come from the current identity through UserInfo, not from strUserName.
            string s_funcRight = sysUser.getFunctionRight(FuncId).ToString();
            string strColumns = sysTable.JsonDataGridColumns(strTable, gridOptions["titlecols"]);

            string jsonResult = @"{'toolbar':" + strToolbar + @",'columns':" + strColumns + @",'gridtype':" + gridOptions["gridtype"] + ",'rightNum':" + s_funcRight + @"}";
            return jsonResult;
        }

        /// <summary>
        /// Like jsonPageOption, but with query-grid columns built from FuncId and no rights number.
        /// </summary>
        private string jsonQueryOption(string FuncId, string strUserName)
        {
            //Toolbar
            sysFunction sysFun = new sysFunction();
            string strToolbar = sysFun.getToolbarString(FuncId, strUserName);

            //主要用于datagrid
            Dictionary<string, string> gridOptions = sysFun.getGridOptions(FuncId);
            sysTable sysTable = new sysTable();
            string strColumns = sysTable.JsonQueryDataGridColumns(FuncId);

            string jsonResult = @"{'toolbar':" + strToolbar + @",'columns':" + strColumns + @",'gridtype':" + gridOptions["gridtype"] + @"}";
            return jsonResult;
        }
        #endregion



        private string jsonEditForm(string editType, string CollectId, string Id)
        {
            sysTable sysT = new sysTable();
            string jsonResult = sysT.JsonEditForm(editType, CollectId, Id);
            return jsonResult;
        }

        private string jsonEditFormData(string editType, string CollectId, string Id)
        {
            sysTable sysT = new sysTable();
            string jsonResult = sysT.JsonEditForm(editType, CollectId, Id);
            return jsonResult;
        }

        //获取用户当前选择的皮肤
        private string getTheme(int user)
        {
            UserInfo userinfo = new UserInfo();
            return userinfo.GetUserTheme(user);
        }

        //获取用户偏好的皮肤列表
        private string getThemeList(int user)
        {
            UserInfo userinfo = new UserInfo();
            DataTable dt = userinfo.GetUserThemeList(user);
            string jsonResult = Converters.ToJson(dt);
            return jsonResult;
        }


        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        //显示时间不足两位时自动补0
        private string FormatTime(string strTime)
        {
            // Pads each part to two digits and joins parts 1 and 2 with '-' and later parts with a
            // space. Example: '7-3-5 9' gives '07-03-05 09'. Only '-' and space split parts, so a
            // value such as 9:5 stays one part and is padded only when shorter than two
            // characters.
            if (strTime.Length > 0)
            {
                string[] s = strTime.Replace(" ", "-").Split('-');
                for (int i = 0; i < s.Length; i++)
                {
                    if (s[i].Length < 2) s[i] = s[i].PadLeft(2, '0');
                    switch (i)
                    {
                        case 0:
                            strTime = s[i];
                            break;
                        case 1:
                            strTime = strTime + "-" + s[i];
                            break;
                        case 2:
                            strTime = strTime + "-" + s[i];
                            break;
                        case 3:
                            strTime = strTime + " " + s[i];
                            break;
                        default:
                            strTime = strTime + " " + s[i];
                            break;
                    }
                }
            }
            return strTime;
        }
    }
}
