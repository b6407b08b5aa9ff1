/*
 * Reads and maintains the sys_Function tree, where each row has a FunId and a parent pId, and each
 * level extends the parent id by three characters. Role-based queries fetch the comma-separated
 * RoleFunc list of the user's role and turn every item into a MySQL parameter through
 * AppendInParameters. They then return the enabled rows that list allows. Menu, toolbar and tree
 * builders serialize those rows into JSON or JavaScript object text for the client.
 * GetTreeJsonByTable accumulates its output in the instance fields result and sb across its
 * recursion, so each instance builds one tree.
 */
using MySql.Data;
using System;
using System.Data;
using System.Text;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using DBHelper;


namespace TORNEBEX.BLL
{
    /// <summary>
    /// 数据访问类:sysFunction
    /// </summary>
    public class sysFunction : System.Web.UI.Page
    {
        /// <summary>
        /// 客户端类型：11对应Web站点，21对应微信端
        /// </summary>
        public enum enumClientType
        {
            /// <summary>
            /// The numbers match the ClientType column; ALL means no ClientType filter is added in
            /// the queries below.
            /// </summary>
            ALL=0,
            WEB=11,
            WX=21
        }
        /// <summary>
        /// One helper is shared by every query of this instance and is built from the global
        /// connection string.
        /// </summary>
        private readonly DBHelper.MySql sqlHelper = new DBHelper.MySql(Glo.dbo_ConnectionString, Glo.LogSource);

        /// <summary>
        /// These buffers are used only by GetTreeJsonByTable: sb holds the current fragment and
        /// result the finished text. Neither is cleared at the start of a call, so a second tree
        /// built with the same instance is appended after the first.
        /// </summary>
        StringBuilder result = new StringBuilder();
        StringBuilder sb = new StringBuilder();

        public sysFunction() { }

        /// <summary>
        /// 获取下一个可用ID
        /// </summary>
        /// <param name="pId">父功能编号</param>
        /// <returns></returns>
        public string getSysFunctionNewId(string pId)
        {
            // Takes the largest FunId under the parent, keeps its last three characters, adds one
            // and left-pads to three digits. A largest id ending in 002 yields "003", and a parent
            // with no children yields "001" through the ifnull default. The result is prefixed
            // with pId to form the new id, and root rows are found with pId "".
            string strSQL = "select right(concat('00',right(ifnull(max(Funid),'0'),3)+1),3) from sys_Function where ifnull(pId,'')=@pId";
            var parameters = new MySqlParameter[] { new MySqlParameter("pId", pId) };

            return pId + sqlHelper.GetOneVal(strSQL, parameters);
        }
        /// <summary>
        /// 获取所有功能清单
        /// </summary>
        /// <returns></returns>
        public DataTable getFunction() { return getFunction(enumClientType.ALL); }
        /// <summary>
        /// ALL lists Module and Form rows of every client. Any other value adds its number as a
        /// ClientType filter; for example, WX adds ClientType=21.
        /// </summary>
        public DataTable getFunction(enumClientType clientType)
        {

            string strSQL;
            switch (clientType)
            {
                case enumClientType.ALL:
                    strSQL = "Select * From sys_Function Where FunType='Module' or FunType='Form' Order By OrderSame";
                    break;
                default:
                    strSQL = "Select * From sys_Function Where (FunType='Module' or FunType='Form') And ClientType=" + Convert.ToInt32(clientType).ToString() + " Order By OrderSame";
                    break;
            }
            return sqlHelper.GetDataTable(strSQL);
        }
        public DataTable getFunction(int startLayer, int Count)
        {
            // Depth is the FunId length divided by three. Because MySQL division gives fractions,
            // startLayer 1 with Count 2 returns ids of 3 to 8 characters: 4/3 still lies in [1,
            // 3).
            string strSQL = string.Format("Select * From sys_Function Where Length(FunId)/3>={0} And Length(FunId)/3<{0}+{1} Order By pId,OrderSame", startLayer, Count);
            return sqlHelper.GetDataTable(strSQL);
        }

        /// <summary>
        /// 查看指定pid的功能
        /// </summary>
        /// <param name="parentId"></param>
        /// <returns></returns>
        public DataTable getFunction(string parentId)
        {
            string strSQL = "select ROW_NUMBER() over(Order By OrderSame ) as 序号, * from sys_Function Where pId=@pId ";
            var parameters = new MySqlParameter[] { new MySqlParameter("pId", parentId) };
            return sqlHelper.GetDataTable(strSQL, parameters);
        }

        /// <summary>
        /// 获取系统选项
        /// </summary>
        /// <returns></returns>
        public DataTable getSysOptions()
        {
            string strSQL = "select * from sys_Options";
            return sqlHelper.GetDataTable(strSQL);
        }

        /// <summary>
        /// 获得指定FID的子FID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public DataTable getChildFunctions(string Id)
        {
            // Returns direct children only, ordered by OrderSame; deeper descendants need further
            // calls.
            string strSQL = "Select * From sys_Function Where pId=@pId Order By OrderSame ";
            var parameters = new MySqlParameter[] { new MySqlParameter("pId", Id) };
            return sqlHelper.GetDataTable(strSQL, parameters);
        }

        /// <summary>
        /// 获得指定用户可以查看的功能清单，自动获取当前登录用户
        /// </summary>
        /// <returns></returns>
        public DataTable GetSplitRoleFunc()
        {
            // User comes from the Page base class. Its name must be the numeric user id, because
            // the overload below parses it with int.Parse. Passing "" returns functions of every
            // type.
            string user = User.Identity.Name;
            return GetSplitRoleFunc(user, "", enumClientType.ALL);
        }
        /// <summary>
        /// 获得指定用户可以查看的功能清单，只返回FunType为Module和Form的
        /// </summary>
        /// <param name="user">用户号</param>
        /// <returns></returns>
        public DataTable GetSplitRoleFunc(string user)
        {
            return GetSplitRoleFunc(user, "Module,Form", enumClientType.ALL);
        }
        /// <summary>
        /// 获得指定用户可以查看的功能清单，返回所有类型的功能
        /// </summary>
        /// <param name="user"></param>
        /// <param name="clientType"></param>
        /// <returns></returns>
        public DataTable GetSplitRoleFunc(string user, enumClientType clientType)
        {
            return GetSplitRoleFunc(user, "", clientType);
        }
        /// <summary>
        /// 获得指定用户可以查看的功能清单
        /// </summary>
        /// <param name="user">用户</param>
        /// <param name="FunType">返回当前功能，填写功能类型，如Fold，Form，填写"Module，Form"表示两都都是需要的，否则空则表示全部返回</param>
        /// <returns></returns>
        public DataTable GetSplitRoleFunc(string user, string FunType, enumClientType clientType)
        {
            // The user's role supplies RoleFunc, a comma-separated list of FunIds that the rest of
            // the query is restricted to.
            string strSql = @"select RoleFunc from user_Role r inner join user_Main m on r.Id=m.RoleId where m.id=@user";
            // A non-numeric user throws FormatException here, before any query runs.
            var parameters = new MySqlParameter[]{new MySqlParameter("user",int.Parse(user))};
            string FunItems = sqlHelper.GetOneVal(strSql,out strSql, parameters);
            var queryParameters = new List<MySqlParameter>();

            // For RoleFunc "001,001001" this becomes "And FunId in (@funid0,@funid1)", with the
            // two values added as parameters.
            string FunItemSQL = string.Format("And FunId in ({0})", AppendInParameters("funid", FunItems, queryParameters));
            string clientTypeSQL =(clientType==enumClientType.ALL) ? "" : string.Format("And ClientType={0}",Convert.ToInt32(clientType));
            // FunType is split on commas without trimming, so "Module,Form" matches both types
            // while "Module, Form" looks for " Form".
            string FunTypeSQL = (FunType == "") ? "" : ("And FunType in (" + AppendInParameters("funtype", FunType, queryParameters) + ")");
            // Enable=1 always applies, and the other filters appear only when built above. The
            // distinct prefixes funid and funtype keep the parameter names from clashing.
            strSql = string.Format("select * from sys_Function where Enable=1 {0} {1} {2} order by pId,OrderSame",FunItemSQL, FunTypeSQL, clientTypeSQL);
            return sqlHelper.GetDataTable(strSql, queryParameters.ToArray());
        }
        /// <summary>
        /// 获得指定微信openid可以查看的功能清单
        /// </summary>
        /// <param name="openid">微信openid</param>
        /// <param name="FunType">返回当前功能，填写功能类型，如Fold，Form，填写"Module，Form"表示两都都是需要的，否则空则表示全部返回</param>
        /// <returns></returns>
        public DataTable GetWxFunc(string openid, string FunType)
        {
            // Looks up the role by WeChat openid instead of numeric id and always restricts the
            // rows to ClientType 21, the WX value.
            string strSql = @"select RoleFunc from user_Role r inner join user_Main m on r.Id=m.RoleId where m.openid=@openid";
            var parameters = new MySqlParameter[] { new MySqlParameter("openid", openid) };
            string FunItems = sqlHelper.GetOneVal(strSql, out strSql, parameters);
            var queryParameters = new List<MySqlParameter>();
            string FunItemsSQL = AppendInParameters("funid", FunItems, queryParameters);
            string FunTypeSQL = (FunType == "") ? "" : ("And FunType in (" + AppendInParameters("funtype", FunType, queryParameters) + ")");
            strSql = string.Format(@"select * from sys_Function where Enable=1 and ClientType=21 and FunId in ({0}) {1} order by pId,OrderSame", FunItemsSQL, FunTypeSQL);
            return sqlHelper.GetDataTable(strSql, queryParameters.ToArray());
        }

        /// <summary>
        /// 将逗号分隔的值转换为参数占位符列表，并添加对应参数
        /// </summary>
        /// <param name="prefix">参数名前缀</param>
        /// <param name="values">逗号分隔的值</param>
        /// <param name="parameters">参数集合</param>
        /// <returns></returns>
        private static string AppendInParameters(string prefix, string values, List<MySqlParameter> parameters)
        {
            // Splits on commas and makes one parameter per item, named prefix plus index, then
            // returns the joined placeholder list. An empty string still yields one empty item and
            // one placeholder, which matches nothing unless an empty id exists.
            string[] items = values.Split(',');
            string[] names = new string[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                names[i] = "@" + prefix + i;
                parameters.Add(new MySqlParameter(names[i], items[i]));
            }
            return string.Join(",", names);
        }
        /// <summary>
        /// 获取导航菜单，返回Json数据
        /// </summary>
        /// <param name="Uid"></param>
        /// <returns></returns>
        public string getMenusString(string Uid)
        {
            // Builds nested menus with single-quoted keys and values; GetSplitRoleFunc(Uid)
            // returns only Module and Form rows.
            DataTable FuncTable = GetSplitRoleFunc(Uid);
            StringBuilder sb = new StringBuilder();//菜单

            //构建递归结构表
            DataSet objDs = new DataSet();
            objDs.Tables.Add(FuncTable);
            // The relation links a row's FunId to the pId of its child rows, so GetChildRows can
            // walk the tree. With createConstraints false, rows whose pId has no parent in the
            // table are allowed.
            objDs.Relations.Add("fun", FuncTable.Columns["FunId"], FuncTable.Columns["pId"], false);

            // Every Module row in the table starts a top-level entry, and only those with child
            // rows are written. AppendMenu fills each entry, and the braces around it come from
            // here.
            DataView view = new DataView(FuncTable, "FunType='Module'", "", DataViewRowState.CurrentRows);
            sb.Append("{'menus': [");
            for (int i = 0; i < view.Count; i++)
            {
                if (view[i].Row.GetChildRows("fun").Length > 0)
                {
                    sb.Append("{");
                    AppendMenu(view[i].Row, ref sb);
                    if (i < view.Count - 1) sb.Append("},");
                    else sb.Append("}");
                }
            }
            sb.Append("]}");
            return sb.ToString();
        }

        /// <summary>
        /// 获取导航菜单，返回Json数据
        /// </summary>
        /// <param name="Uid"></param>
        /// <param name="clientType"></param>
        /// <returns></returns>
        public string getMenus(string Uid, enumClientType clientType)
        {
            // Unlike getMenusString, this returns all function types for the client and only two
            // levels. Each Module row is written with its direct children, and deeper rows are
            // left out.
            DataTable FuncTable = GetSplitRoleFunc(Uid, clientType);
            StringBuilder sb = new StringBuilder();//菜单

            //构建递归结构表
            DataSet objDs = new DataSet();
            objDs.Tables.Add(FuncTable);
            objDs.Relations.Add("fun", FuncTable.Columns["FunId"], FuncTable.Columns["pId"], false);
            cls_Menus model;
            cls_Menus _son;
            DataView view = new DataView(FuncTable, "FunType='Module'", "", DataViewRowState.CurrentRows);
            sb.Append("[");
            for (int i = 0; i < view.Count; i++)
            {
                //每个顶级子类
                 model = new cls_Menus()
                {
                    id = view[i].Row["FunId"].ToString(),
                    path = view[i].Row["URL"].ToString(),
                    title = view[i].Row["FunName"].ToString(),
                    level = 1, //层级
                    icon = view[i].Row["Icon"].ToString()
                };
                if (view[i].Row.GetChildRows("fun").Length > 0)
                {
                    //每个顶级下的子类数据
                    foreach (DataRow son in view[i].Row.GetChildRows("fun"))
                    {
                         _son = new cls_Menus()
                        {
                            id = son["FunId"].ToString(),
                            path = son["URL"].ToString(),
                            title = son["FunName"].ToString(),
                            level = 2,
                            icon = son["Icon"].ToString()
                        };
                        model.appendChildren(_son);
                    }
                }
                //组合json 字符 追加到菜单
                if (i == 0) sb.Append(model.json);
                else sb.Append("," + model.json);
            }
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// 获取首页标题
        /// </summary>
        /// <returns></returns>
        public string get_DefaultPage_Title()
        {
            // Returns the single value stored under the option name DefaultPage_Title.
            string strSql = "select OptionValue from sys_Options where OptionName='DefaultPage_Title'";
            return sqlHelper.GetOneVal(strSql);
        }

        /// <summary>
        /// 获得指定 Funid的功能表名
        /// </summary>
        /// <param name="strFunId"></param>
        /// <returns></returns>
        public string getFunTable(string strFunId)
        {
            string strSql = "SELECT FunTable FROM sys_Function WHERE FunId=@FunId";
            var parameters = new MySqlParameter[] { new MySqlParameter("FunId", strFunId) };
            return sqlHelper.GetOneVal(strSql, parameters);
        }

        /// <summary>
        /// 获得Easyui所需的Toolbar对象
        /// </summary>
        /// <param name="FuncId">父功能编号</param>
        /// <param name="user">用户编号</param>
        /// <returns></returns>
        public string getToolbarString(string FuncId, string user)
        {
            try
            {
                StringBuilder sb = new StringBuilder();

                // Only Button rows allowed by the user's role are fetched. They are then narrowed
                // to buttons under FuncId and sorted by OrderSame.
                DataTable RoleFuncTool = GetSplitRoleFunc(user, "Button", enumClientType.ALL);
                DataView view = new DataView(RoleFuncTool);
                view.RowFilter = string.Format("pId='{0}' And FunType='Button'", FuncId);
                view.Sort = "OrderSame";
                DataRow r;
                string rValue;
                for (int i = 0; i < view.Count; i++)
                {
                    r = view[i].Row;
                    // A button named "-" becomes a toolbar separator instead of an object.
                    if (r["FunName"].ToString().Equals("-"))
                    {
                        sb.Append(",'-'");
                    }
                    else
                    {
                        // handler is inserted without quotes, so the column must hold a JavaScript
                        // function or its name; the other fields are single-quoted.
                        rValue = string.Format("id: '{0}',text: '{1}',iconCls: '{2}',handler: {3}",r["FunItem"].ToString(), r["FunName"].ToString(), r["Icon"].ToString(), r["handler"].ToString());
                        sb.Append(",{");
                        sb.Append(rValue);
                        if (r["enable"].ToString().ToLower().Equals("false"))
                            sb.Append(",disabled:true");
                        sb.Append("}");
                    }
                }
                if (sb.Length > 0)
                {
                    // Every item was written with a leading comma, so the first character is
                    // skipped: ",{a},'-'" becomes "[{a},'-']".
                    return string.Format("[{0}]", sb.ToString(1, sb.Length - 1));
                }
                return "[]";
            }
            catch
            {
                // Any failure returns "", which differs from the "[]" returned when the user has
                // no buttons here.
                return "";
            }
        }

        /// <summary>
        /// 生成菜单json递归格式
        /// </summary>
        /// <param name="row"></param>
        /// <param name="strMenus"></param>
        private void AppendMenu(DataRow row, ref StringBuilder strMenus)
        {
            // Writes one menu object's fields without braces; the caller supplies them. A url key
            // is added only when URL is not empty. Children are written recursively into a 'menus'
            // array, whose closing bracket follows the last child.
            strMenus.Append(string.Format("'menuid':'{0}','menuname':'{1}','icon':'{2}'", row["FunId"].ToString(), row["FunName"].ToString(), row["Icon"].ToString()));
            if (row["URL"].ToString() != "")
                strMenus.Append(string.Format(",'url':'{0}'", row["url"].ToString()));
            DataRow[] childRows = row.GetChildRows("fun");
            if (childRows.Length > 0)
            {
                strMenus.Append(",");
                strMenus.Append("'menus': [");
                for (int i = 0; i < childRows.Length; i++)
                {
                    strMenus.Append("{");
                    AppendMenu(childRows[i], ref strMenus);
                    if (i < childRows.Length - 1) strMenus.Append("},");
                    else strMenus.Append("}]");
                }
            }
        }
        /// <summary>
        /// 获取表格的配置数据，包括功能名称和功能所使用的SQL语句
        /// </summary>
        /// <param name="FunId"></param>
        /// <returns>包含四个字段的字典表</returns>
        public Dictionary<string, string> getGridOptions(string FunId)
        {
            // Returns the four entries funname, gridtype, titlecols and funtable from the first
            // matching row. An unknown FunId leaves no row, so Rows[0] throws and null is
            // returned.
            try
            {
                string strSQL = "Select * From sys_Function Where FunId=@id";
                var parameters = new MySqlParameter[] { new MySqlParameter("id", FunId) };
                DataTable dt = sqlHelper.GetDataTable(strSQL, parameters);
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("funname", dt.Rows[0]["FunName"].ToString());
                dic.Add("gridtype", dt.Rows[0]["GridType"].ToString());
                dic.Add("titlecols", dt.Rows[0]["GridTitleCols"].ToString());
                dic.Add("funtable", dt.Rows[0]["FunTable"].ToString());
                return dic;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 获取树形功能描述结构JSON格式字符串
        /// </summary>
        /// <param name="table">功能表</param>
        /// <param name="idCol">功能ID字段</param>
        /// <param name="txtCol">功能文本字段</param>
        /// <param name="rela">父级字段</param>
        /// <param name="pId">父级ID</param>
        /// <param name="type">父级类型:1表示href连接到表格编辑器OperatingFun.aspx2表示检查级联显示菜单功能树。ShowSysFuntion.aspx</param>
        /// <returns></returns>
        public StringBuilder GetTreeJsonByTable(DataTable table, string idCol, string txtCol, string rela, Object pId, string type)
        {

            // Flushes any fragment left by the caller into result before starting this level. The
            // recursive call relies on this to move the text ending in "children": into place.
            result.Append(sb.ToString());
            sb.Clear();

            if (table.Rows.Count > 0)
            {
                sb.Append("[");
                // Selects rows whose parent column equals pId, quoted as text in the DataTable
                // filter.
                string str = string.Format("{0}='{1}'", rela, pId);
                DataRow[] rows = table.Select(str);
                if (rows.Length > 0)
                {
                    string ns = "";
                    foreach (DataRow r in rows)
                    {
                        // type "1" links to the table editor and "2" to the function tree page;
                        // any other value leaves the url empty.
                        if (type == "1")
                        {
                            ns = "OperatingFun.aspx?Funid=" + r[idCol]?.ToString() + "&pid=" + pId?.ToString();
                        }

                        if (type == "2")
                        {
                            ns = "ShowSysFuntion.aspx?Funid=" + r[idCol]?.ToString() + "&pid=" + pId?.ToString();
                        }

                        sb.Append("{\"Funid\":\"" + r[idCol]?.ToString() + "\",\"text\":\"" + r[txtCol]?.ToString() + "\",\"state\":\"closed\",\"attributes\": {\"url\":\"" + ns + "\"}");
                        if (table.Select(string.Format("{0}='{1}'", rela, r[idCol])).Length > 0)
                        {
                            sb.Append(",\"children\":");
                            // The recursive call appends the child array to the same result. For
                            // one root with one child, the final text is
                            // [{root...,"children":[{child...}]}].
                            GetTreeJsonByTable(table, idCol, txtCol, rela, r[idCol], type);
                            result.Append(sb.ToString());
                            sb.Clear();

                        }
                        result.Append(sb.ToString());
                        sb.Clear();

                        sb.Append("},");
                    }

                    // Removes the comma after the last object, leaving "}" before the closing
                    // bracket.
                    sb = sb.Remove(sb.Length - 1, 1);

                }

                // A table with rows but no match for pId still produces "[]", while an empty table
                // appends nothing.
                sb.Append("]");
                result.Append(sb.ToString());
                sb.Clear();
            }
            return result;
        }
        /// <summary>
        /// 新增FID
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="FunName"></param>
        /// <param name="Icon"></param>
        /// <param name="URL"></param>
        /// <param name="OrderSame"></param>
        /// <param name="Enable"></param>
        /// <returns></returns>
        public bool Add(string pid, string FunName, string Icon, string URL, string OrderSame, string Enable)
        {
            // The new Funid is computed by getSysFunctionNewId in its own query before this insert
            // runs.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into sys_Function ( ");
            strSql.Append("Funid, pid,FunName,Icon,URL,OrderSame,Enable)");
            strSql.Append(" values (");
            strSql.Append("@Funid,@pid,@FunName,@Icon,@URL,@OrderSame,@Enable )");
            var parameters = new MySqlParameter[]{
                 new MySqlParameter("@Funid",getSysFunctionNewId(pid)),
                 new MySqlParameter("@pid", pid),
                 new MySqlParameter("@FunName", FunName),
                 new MySqlParameter("@Icon", Icon),
                 new MySqlParameter("@URL", URL),
                 new MySqlParameter("@OrderSame",OrderSame),
                 new MySqlParameter("@Enable",Enable)};
            return sqlHelper.ExecNonQuery(strSql.ToString(), parameters);
        }
        /// <summary>
        /// 删除FID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool Delete(string id)
        {
            // Deletes only the row with this Funid; rows whose pid points at it are not touched by
            // this statement.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("Delete from sys_Function ");
            strSql.Append(" where Funid=(@id)");
            var parameters = new MySqlParameter[]{
               new MySqlParameter("@id",id)
            };
            string outSql;
            return sqlHelper.ExecNonQuery(strSql.ToString(), out outSql, parameters);
        }
    }
}
