/*
 * Turns table and column metadata into SQL, JSON and HTML for a grid-and-form web UI. Table
 * definitions come from sys_Collect and sys_Item, and per-user column settings come from user_Item
 * and View_User_Item. Most entry points first accept a table name through ValidateTableName, then
 * get columns from TableColumns, build SQL text with those names spliced in, and run it through
 * the one shared helper. Code lists from CodeData become nested tree JSON through jsonCode,
 * getJson and treeNode, using a self-relation from Code to pCode. Edits go back through
 * SaveFormData, SortSwap and DataRemoveRow, which hand changed DataTables or delete statements to
 * the helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using MySql.Data.MySqlClient;
using DBHelper;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Web.Script.Serialization;
using System.Security.Cryptography;
using System.Collections;

namespace TORNEBEX.BLL
{
    /// <summary>
    /// Derives from Page so that the User property gives the current request's identity. Several
    /// overloads parse User.Identity.Name as an integer user id, so they need a request context
    /// with a numeric user name, or int.Parse throws FormatException.
    /// </summary>
    public class sysTable : System.Web.UI.Page
    {
        /// <summary>
        /// Every query in the class runs through this one helper instance. It is built when the
        /// object is constructed, from the connection string and log source held in Glo.
        /// </summary>
        private DBHelper.MySql sqlHelper = new DBHelper.MySql(Glo.dbo_ConnectionString, Glo.LogSource);
        /// <summary>
        /// Returns the sibling definitions of a main table: rows sharing its groupType, found only
        /// when mainTable's own row has MainTable=1, minus mainTable itself, ordered by OrderSame.
        /// An id that is not a main table gives an empty subquery and so an empty result.
        /// </summary>
        public DataTable subTables(string mainTable)
        {
            return sqlHelper.GetDataTable("select * from sys_Collect where groupType in (select groupType from sys_Collect where CollectId=@id and MainTable=1) and CollectId<>@id order by OrderSame", new MySqlParameter[1] {
       new MySqlParameter("id",mainTable)
      });
        }
        public string JsonSubTables(string mainTable)
        {
            // Builds a JavaScript array literal with unquoted keys and single-quoted values, not
            // strict JSON. For example, a row with CollectId T_A and Description Rooms adds
            // {id:'T_A',title:'Rooms'}, and each entry is followed by a comma.
            DataTable dt = subTables(mainTable);
            StringBuilder sb = new StringBuilder();
            sb.Append("[");
            foreach (DataRow r in dt.Rows)
            {
                // Only Description goes through JavaScriptStringEncode, so a quote in a title
                // cannot close the single-quoted string. CollectId is appended exactly as read.
                sb.Append("{id:'" + r["CollectId"].ToString() + "',title:'" + System.Web.HttpUtility.JavaScriptStringEncode(r["Description"].ToString()) + "'},");
            }
            sb.Append("]");
            return sb.ToString();
        }
        /// <summary>
        /// 返回表描述
        /// </summary>
        /// <param name="tbName"></param>
        /// <returns></returns>
        public string GetCollectDescription(string tbName)
        {
            // Returns null before any lookup when the name is not a known table or a custom
            // collection.
            if (!ValidateTableName(tbName))
                return null;
            string strSQL = "SELECT Description FROM sys_Collect WHERE CollectId=@id";
            string errInfo;
            // Any error text the helper writes to errInfo is not used here.
            return sqlHelper.GetOneVal(strSQL, out errInfo, new MySqlParameter[] { new MySqlParameter("id", tbName) });
        }
        /// <summary>
        /// 返回指定类型的表
        /// </summary>
        /// <param name="arrCols"></param>
        /// <returns></returns>
        public DataTable GetColumns(string arrCols)
        {
            // The whole arrCols string is bound as one parameter value, so IN compares against
            // that single value rather than a list split on commas.
            string strSql = "SELECT * FROM sys_Item WHERE CollectId+'.'+FieldName IN (@id) ORDER BY OrderSame";
            return sqlHelper.GetDataTable(strSql, new MySqlParameter("id", arrCols));
        }
        /// <summary>
        /// 返回表的列信息
        /// </summary>
        /// <param name="tbName"></param>
        /// <returns></returns>
        public DataTable TableColumns(string tbName)
        {
            // Uses the current user's numeric id and passes an empty titleCols.
            return TableColumns(int.Parse(User.Identity.Name), tbName, "");
        }
        public DataTable TableColumns(int uid, string tbName, string titleCols)
        {
            // Returns null for an empty name as well as for a rejected one, so callers that go on
            // to read Rows need a valid name.
            if (!ValidateTableName(tbName) || tbName == "")
                return null;
            // Before every read, adds to user_Item one row for each pair of user and sys_Item
            // column whose user.table.field key is not already present. The left join on 1=1 pairs
            // every user with every column. This seeds each user's settings with sys_Item's
            // OrderSame and DataGridVisible.
            string sql = @"insert into user_Item select user_main.Id parentId,sys_Item.CollectId,sys_Item.FieldName,sys_Item.OrderSame,sys_Item.DataGridVisible from user_Main left join sys_Item on 1=1 where cast(user_Main.Id as varchar)+'.'+CollectId+'.'+FieldName not in (select cast(user_Main.Id as varchar)+'.'+CollectId+'.'+FieldName from user_Main inner join user_Item on user_Main.Id=user_Item.parentId)";
            sqlHelper.ExecNonQuery(sql);
            // After that sync, reads only this user's enabled columns for the table, with
            // duplicates removed and ordered by OrderSame. titleCols does not take part in either
            // query.
            sql = @"SELECT distinct * FROM View_User_Item WHERE u_id=@uid And CollectId=@tbid And Enabled=1 ORDER BY OrderSame";
            return sqlHelper.GetDataTable(sql, new MySqlParameter("uid", uid), new MySqlParameter("tbid", tbName));
        }
        public DataTable QueryGridColumns(string FuncId)
        {
            // Finds a function's grid columns by joining sys_Item to sys_Function on FunTable. The
            // result is every column defined for the table bound to FunId, with no per-user
            // filtering.
            string strSQL = "select sys_Item.* from sys_Item inner join sys_Function on sys_Item.CollectId=sys_Function.FunTable where FunId=@id Order by sys_Item.OrderSame";
            return sqlHelper.GetDataTable(strSQL, new MySqlParameter("id", FuncId));
        }
        /// <summary>
        /// 返回表的列信息
        /// </summary>
        /// <param name="tbName"></param>
        /// <returns></returns>
        public DataTable TableALLColumns(string tbName)
        {
            if (!ValidateTableName(tbName))
                return null;
            // Unlike TableColumns, reads sys_Item directly, so it returns every defined column
            // whatever the user settings or Enabled flags.
            string strSql = "SELECT * FROM sys_Item WHERE CollectId=@id ORDER BY OrderSame";
            return sqlHelper.GetDataTable(strSql, new MySqlParameter("id", tbName));
        }
        /// <summary>
        /// 返回模板内行数据
        /// </summary>
        /// <param name="tbName"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public DataTable TableRow(string tbName, int id)
        {
            if (!ValidateTableName(tbName))
                return null;
            // A table name cannot be bound as a parameter, so it is formatted into the SQL only
            // after ValidateTableName has accepted it. The row id itself is bound.
            string strSql = string.Format("SELECT * FROM {0} WHERE id=@id", tbName);
            return sqlHelper.GetDataTable(strSql, new MySqlParameter("id", id));
        }
        public DataTable TableNewRow(string tbName)
        {
            // Defaults to main-table numbering with no parent id.
            return TableNewRow(tbName, true, 0);
        }
        public DataTable TableNewRow(string tbName, bool isMainTable, int pid)
        {
            if (!ValidateTableName(tbName))
                return null;
            // limit 0 returns no rows but does return the table's schema, so dt gets the real
            // column names and types.
            string strSQL = string.Format("SELECT * FROM {0} limit 0", tbName);
            DataTable dt = sqlHelper.GetDataTable(strSQL);
            // The new row is in the Added state. SaveFormData relies on that state to choose an
            // insert over an update.
            dt.Rows.Add(dt.NewRow());
            if (isMainTable)
            {
                // The next OrderId is one more than the highest in the whole table. For example, a
                // maximum of 7 gives 8, and an empty table gives Ifnull(null,0)+1 = 1. The table
                // must have an OrderId column, or the row indexer throws ArgumentException.
                strSQL = string.Format("SELECT Ifnull(Max(OrderId),0)+1 FROM {0}", tbName);
                dt.Rows[0]["OrderId"] = int.Parse(sqlHelper.GetOneVal(strSQL));
            }
            else
            {
                // Child rows are numbered within their parent only. For example, parent 12 with
                // OrderIds 1 and 2 gives 3, even when other parents have larger values.
                strSQL = string.Format("SELECT Ifnull(Max(OrderId),0)+1 FROM {0} WHERE parentId=@pid", tbName);
                dt.Rows[0]["parentId"] = pid;
                string errInfo;
                dt.Rows[0]["OrderId"] = int.Parse(sqlHelper.GetOneVal(strSQL, out errInfo, new MySqlParameter("pid", pid)));
            }
            return dt;
        }
        /// <summary>
        /// 获取datagrid对象的column定义
        /// </summary>
        /// <param name="tbName"></param>
        /// <returns></returns>
        public string JsonDataGridColumns(string tbName)
        {
            // Passes the identity name as a string. The three-argument overload parses it as an
            // int.
            return JsonDataGridColumns(User.Identity.Name, tbName, "");
        }
        /// <summary>
        /// 按表字段返回datagrid对象的column定义
        /// </summary>
        /// <param name="tbName"></param>
        /// <param name="strCols"></param>
        /// <returns></returns>
        public string JsonDataGridColumns(string tbName, string strCols)
        {
            return JsonDataGridColumns(User.Identity.Name, tbName, strCols);
        }
        /// <summary>
        /// 按表字段返回datagrid对象的column定义
        /// </summary>
        /// <param name="tbName"></param>
        /// <param name="strCols"></param>
        /// <returns></returns>
        public string JsonDataGridColumns(string uid, string tbName, string strCols)
        {
            // Returns a nested array literal [[...]] of column objects for a datagrid. The hidden
            // id column always comes first, so every later column can be appended with a leading
            // comma.
            DataGridColumns c;
            StringBuilder sb = new StringBuilder();
            DataTable dt;
            sb.Append(@"[[{field:'id',title:'id',hidden:true}");
            // strCols is passed on, but TableColumns does not use it. Its only effect here is the
            // parentId column added below.
            dt = TableColumns(int.Parse(uid), tbName, strCols);
            // A non-empty strCols adds a hidden parentId column after id.
            if (strCols.Length > 0)
            {
                sb.Append(",{field:'parentId',title:'parentId',hidden:true}");
            }
            foreach (DataRow r in dt.Rows)
            {
                // PHOTO fields get no grid column at all.
                if (r["FieldType"].ToString().ToUpper() == "PHOTO")
                    continue;
                c = new DataGridColumns { field = r["FieldName"].ToString(), title = r["Description"].ToString() };
                // hidden is a string, so the Json output gets the literal true.
                if (!Convert.ToBoolean(r["DataGridVisible"]))
                    c.hidden = "true";
                // Editors are attached only to columns marked DataGridEdit. Other columns stay
                // read-only in the grid.
                if (Convert.ToBoolean(r["DataGridEdit"]))
                {
                    switch (r["FieldType"].ToString().ToUpper())
                    {
                        case "VARCHAR":
                            // VARCHAR allows floor(FieldLen/2) characters when FieldLen is above
                            // 1, and 1 otherwise. For example, FieldLen 50 gives length[0,25], 3
                            // gives length[0,1], and 1 gives length[0,1].
                            c.editor = string.Format("{{type:'validatebox',options:{{validType:'length[0,{0}]'}}}}", int.Parse(r["FieldLen"].ToString()) > 1 ? int.Parse(System.Math.Floor(Convert.ToDouble(r["FieldLen"]) / 2).ToString()) : 1);
                            break;
                        case "NVARCHAR":
                            // NVARCHAR uses FieldLen unchanged, with a floor of 1. For example,
                            // FieldLen 50 gives length[0,50].
                            c.editor = string.Format("{{type:'validatebox',options:{{validType:'length[0,{0}]'}}}}", int.Parse(r["FieldLen"].ToString()) > 1 ? int.Parse(r["FieldLen"].ToString()) : 1);
                            break;
                        case "TEXT":
                            c.editor = "'textarea'";
                            break;
                        case "INT":
                            c.editor = "{type:'numberbox',options:{precision:0}} ";
                            break;
                        case "NUMERIC":
                            // The number of decimals comes straight from the FieldDec column text.
                            // For example, FieldDec 2 gives precision:2.
                            c.editor = string.Format("{{type:'numberbox',options:{{precision:{0}}}}} ", r["FieldDec"].ToString());
                            break;
                        case "DATE":
                        case "DATETEXT":
                            // Date-only fields also get the GridDateFormatter formatter. The
                            // DATETIME cases below get only the date editor.
                            c.editor = "{type:'date'}";
                            c.formatter = "GridDateFormatter";
                            break;
                        case "DATETIME":
                        case "DATETIMETEXT":
                            c.editor = "{type:'date'}";
                            break;
                        case "VARBINARY":
                            c.editor = "'easyui-filebox'";
                            break;
                        // Types not listed keep no editor but are still emitted as columns.
                        default:
                            break;
                    }
                }
                // The leading comma is always valid because the id column was written first.
                sb.Append(string.Format(",{0}", c.Json));
            }
            sb.Append("]]");
            return sb.ToString();
        }
        /// <summary>
        /// Builds the column list for a query function's grid. It reads sys_Item columns through
        /// QueryGridColumns and adds no id column.
        /// </summary>
        public string JsonQueryDataGridColumns(string FuncId)
        {
            DataGridColumns c;
            StringBuilder sb = new StringBuilder();
            sb.Append("[[");
            DataTable dt = QueryGridColumns(FuncId);
            // With no id column ahead of them, each entry still gets a leading comma, and the
            // first one is removed after the loop.
            foreach (DataRow r in dt.Rows)
            {
                c = new DataGridColumns { field = r["FieldName"].ToString(), title = r["Description"].ToString() };
                if (!Convert.ToBoolean(r["DataGridVisible"]))
                    c.hidden = "true";
                sb.Append(string.Format(",{0}", c.Json));
            }
            // Index 2 is the comma right after "[[". For example, "[[,{a},{b}" becomes
            // "[[{a},{b}". With no rows, the builder is still "[[" (length 2), so nothing is
            // removed and the result is "[[]]".
            if (sb.Length > 2)
                sb.Remove(2, 1);
            sb.Append("]]");
            return sb.ToString();
        }
        /// <summary>
        /// 是否主表
        /// </summary>
        /// <param name="tbName"></param>
        /// <returns></returns>
        public bool IsMainTable(string tbName)
        {
            if (!ValidateTableName(tbName))
                return false;
            string strSQL = "Select MainTable From sys_Collect Where CollectId=@tb";
            string errInfo;
            // bool.Parse accepts only the words true or false, in any case. Any other text from
            // GetOneVal throws FormatException, which is not caught here.
            return bool.Parse(sqlHelper.GetOneVal(strSQL, out errInfo, new MySqlParameter("@tb", tbName)));
        }
        /// <summary>
        /// 获取数据表数据
        /// </summary>
        /// <param name="strFrom"></param>
        /// <returns></returns>
        public DataTable TableData(string strFrom)
        {
            // Uses the current identity name as uid. The three-argument overload does not use uid
            // and gets its columns from TableColumns(strFrom), which reads the identity itself.
            string uid = User.Identity.Name;
            return TableData(uid, strFrom, "");
        }
        /// <summary>
        /// 获取(关联)数据表数据
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="strFrom">表名</param>
        /// <param name="strWhere">过滤，例如：a.id<0</param>
        /// <returns></returns>
        public DataTable TableData(string uid, string strFrom, string strWhere)
        {
            StringBuilder sb = new StringBuilder();
            // Only the user's enabled columns are selected, and no columns at all gives null.
            DataTable cols = TableColumns(strFrom);
            if (cols.Rows.Count == 0)
                return null;
            // Builds, for example, "Select a.Id,a.Name,a.Qty From T a Where a.id<0 Order By
            // a.OrderId". The table is always aliased a, so strWhere must refer to columns as
            // a.<field>.
            sb.Append("Select a.Id");
            foreach (DataRow r in cols.Rows)
            {
                sb.Append(string.Format(",a.{0}", r["FieldName"].ToString()));
            }
            sb.Append(string.Format(" From {0} a", strFrom));
            if (strWhere.Equals(""))
                sb.Append(" Order By a.OrderId");
            else
                sb.Append(string.Format(" Where {0} Order By a.OrderId", strWhere));
            return sqlHelper.GetDataTable(sb.ToString());
        }
        /// <summary>
        /// 分页数据读取
        /// </summary>
        /// <param name="strTable">表名</param>
        /// <param name="Where">过滤条件</param>
        /// <param name="strOrder">排序</param>
        /// <param name="pageNumber">页数</param>
        /// <param name="pageSize">页大小</param>
        /// <param name="total">记录总数</param>
        /// <returns></returns>
        public DataTable PageData(string strTable, string Where, string strOrder, int pageNumber, int pageSize, out int total)
        {
            // Passes an empty titleCols, which selects from TableName alone, and no parameters.
            return PageData(strTable, Where, strOrder, "", pageNumber, pageSize, out total);
        }
        /// <summary>
        /// 分页数据读取
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="Where"></param>
        /// <param name="strOrder"></param>
        /// <param name="pageNumber"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <param name="paras"></param>
        /// <returns></returns>
        public DataTable PageData(string TableName, string Where, string strOrder, string titleCols, int pageNumber, int pageSize, out int total, params MySqlParameter[] paras)
        {
            // total is set first so that every early null return still leaves it at 0.
            total = 0;
            if (!ValidateTableName(TableName))
                return null;
            if (!ValidateOrder(strOrder))
                return null;
            string strSql;
            StringBuilder sbSelect = new StringBuilder();
            StringBuilder sbFrom = new StringBuilder();
            string strWhere;
            Dictionary<string, string> dictTitleCols = new Dictionary<string, string>();
            // Column definitions come from the current user's settings. No enabled columns means a
            // null result.
            DataTable cols = TableColumns(TableName); //需要显示的各列信息
            string tableTitle = "";
            if (cols.Rows.Count == 0)
                return null;
            sbSelect.Append(string.Format("{0}.Id", TableName));
            List<string> temptableColumns = new List<string>();
            // titleCols is a comma list of table.field entries, and each entry needs a dot or s[1]
            // throws. The first table becomes the header table: the FROM clause starts with it,
            // left-joins TableName on header.Id = TableName.parentId, and selects header.Id as
            // parentId. Each later new table is joined on header.Id = table.parentId. For example,
            // "H.Name,G.X" gives "H Left Join T On H.Id=T.parentId Left Join G On
            // H.Id=G.parentId".
            if (!titleCols.Equals(""))
            {
                string[] arrCols = titleCols.Split(',');
                for (int i = 0; i < arrCols.Length; i++)
                {
                    string[] s = arrCols[i].Split('.');
                    if (tableTitle.Length == 0)
                    {
                        dictTitleCols.Add(s[0], s[0]);
                        tableTitle = s[0];
                        sbFrom.Append(string.Format("{0} Left Join {1} On {0}.Id={1}.parentId", tableTitle, TableName));
                        sbSelect.Append(string.Format(",{0}.Id parentId", s[0]));
                    }
                    else
                    {
                        if (!dictTitleCols.ContainsKey(s[0]))
                        {
                            dictTitleCols.Add(s[0], s[0]);
                            sbFrom.Append(string.Format(" Left Join {1} On {0}.Id={1}.parentId", tableTitle, s[0]));
                        }
                    }
                    // Every entry adds its table.field to the select list, including repeats from
                    // the same table.
                    sbSelect.Append(string.Format(",{0}.{1}", s[0], s[1]));
                }
            }
            else
            {
                // With no title columns, the query reads TableName alone, and it also gives the
                // default sort.
                tableTitle = TableName;
                sbFrom.Append(TableName);
            }
            // Date columns are selected as text using conversion style 20 and keep the field name
            // as alias. Plain columns without a CodeId are selected as TableName.field. Only coded
            // columns fall through to the second switch.
            foreach (DataRow col in cols.Rows)
            {
                switch (col["FieldType"].ToString().ToUpper())
                {
                    case "DATE":
                    case "DATETEXT":
                        sbSelect.Append(string.Format(",Convert(varchar(10),{1}.{0},20) {0}", col["FieldName"].ToString(), TableName));
                        continue;
                    case "DATETIME":
                    case "DATETIMETEXT":
                        sbSelect.Append(string.Format(",Convert(varchar,{1}.{0},20) {0}", col["FieldName"].ToString(), TableName));
                        continue;
                    default:
                        if (col["CodeId"].ToString() == "")
                        {
                            sbSelect.Append(string.Format(",{1}.{0}", col["FieldName"].ToString(), TableName));
                            continue;
                        }
                        break;
                }
                // Coded columns are shown by their text. The join subquery is aliased with the
                // field name and exposes the text under that same name, so field.field selects it.
                // For example, field Kind with CodeId K1 adds ",Kind.Kind" and "Left Join (Select
                // Code,Description Kind From sys_CodeItem Where CodeId='K1') Kind On
                // T.Kind=Kind.Code".
                switch (col["CodeId"].ToString().ToUpper())
                {
                    // YHJS shows the RoleName from user_Role in place of the stored role id.
                    case "YHJS": //角色
                        sbSelect.Append(string.Format(",{0}.{0}", col["FieldName"].ToString()));
                        sbFrom.Append(string.Format(" Left Join (Select Id Code, RoleName {0} From user_Role) {0} On {1}.{0}={0}.Code", col["FieldName"].ToString(), TableName));
                        break;
                    case "SYS_FUNCTION": //菜单编码
                        // SYS_FUNCTION values are selected raw, with no join.
                        sbSelect.Append(string.Format(",{1}.{0}", col["FieldName"].ToString(), TableName));
                        break;
                    default:
                        sbSelect.Append(string.Format(",{0}.{0}", col["FieldName"].ToString()));
                        sbFrom.Append(string.Format(" Left Join (Select Code,Description {0} From sys_CodeItem Where CodeId='{1}') {0} On {2}.{0}={0}.Code", col["FieldName"].ToString(), col["CodeId"].ToString(), TableName));
                        break;
                }
            }

            //排序条件
            if (strOrder == "")
            {
                // An empty order falls back to OrderId of the header table. t_press is the one
                // table with its own fixed sort by F_OrderSame, with missing values last, then
                // F_Name.
                switch (TableName.ToLower())
                {
                    case "t_press":
                        strOrder = "Order By Isnull(T_Press.F_OrderSame,9999),T_Press.F_Name";
                        break;
                    default:
                        strOrder = string.Format("Order By {0}.OrderId", tableTitle);
                        break;
                }
            }
            else
                strOrder = string.Format("Order By {0}", strOrder);
            //构建条件
            if (!Where.Equals(""))
            {
                // Paging works by exclusion. Page n drops the ids of the first (n-1)*pageSize
                // rows, found with the same FROM, filter and order. For example, page 3 with size
                // 20 excludes the Top 40 ids and then takes Top 20.
                if (pageNumber > 1)
                    strWhere = string.Format("Where {0} And {1}.id Not In (Select Top {3} {1}.id From {2} Where {0} {4})", Where, tableTitle, sbFrom.ToString(), ((pageNumber - 1) * pageSize).ToString(), strOrder);
                else
                    strWhere = string.Format("Where {0}", Where);
            }
            else
            {
                // Same exclusion without a filter. Page 1, or any pageNumber of 1 or less, gets no
                // WHERE clause.
                if (pageNumber > 1)
                    strWhere = string.Format("Where {0}.id Not In (Select Top {2} {0}.id From {1} {3})", tableTitle, sbFrom.ToString(), ((pageNumber - 1) * pageSize).ToString(), strOrder);
                else
                    strWhere = "";
            }
            // A pageNumber of 0 or below skips the Top limit and returns every matching row.
            if (pageNumber > 0)
            {
                //构建查询语句
                strSql = string.Format("Select Top {0} {1} From {2} {3} {4}", pageSize.ToString(), sbSelect.ToString(), sbFrom.ToString(), strWhere, strOrder);
            }
            else
            {
                //构建查询语句
                strSql = string.Format("Select {0} From {1} {2} {3}", sbSelect.ToString(), sbFrom.ToString(), strWhere, strOrder);
            }
            // The caller's parameters are bound to the page query, so Where may reference them by
            // name.
            DataTable dt = sqlHelper.GetDataTable(strSql, paras);
            // The total is counted only when the page returned rows. An empty page, even one past
            // the end, leaves total at 0.
            if (dt.Rows.Count > 0)
            {
                //查询记录总数
                if (Where.Equals(""))
                    strSql = string.Format("select count(*) from {0}", sbFrom);
                else
                    strSql = string.Format("select count(*) from {0} where {1}", sbFrom, Where);

                // The count query gets new MySqlParameter objects with the same names and values
                // instead of the instances already used for the page query.
                MySqlParameter[] paraTemp = new MySqlParameter[paras.Length];
                for (int i = 0; i < paraTemp.Length; i++)
                {
                    paraTemp[i] = new MySqlParameter(paras[i].ParameterName, paras[i].Value);
                }
                total = int.Parse(sqlHelper.GetOneVal(strSql, paraTemp));
            }
            return dt;
        }
        /// <summary>
        /// 实体查询
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="Where"></param>
        /// <param name="strOrder"></param>
        /// <param name="titleCols"></param>
        /// <param name="pageNumber"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <param name="paras"></param>
        /// <returns></returns>
        public DataTable QueryData(string TableName, string Where, string strOrder, string titleCols, int pageNumber, int pageSize, out int total, params MySqlParameter[] paras)
        {
            // Builds a paged query like PageData, but the FROM clause always starts with
            // TableName, and related tables come from fixed join chains.
            total = 0;
            if (!ValidateTableName(TableName))
                return null;
            if (!ValidateOrder(strOrder))
                return null;
            string strSql, strWhere;
            StringBuilder sbSelect = new StringBuilder();
            StringBuilder sbFrom = new StringBuilder();
            Dictionary<string, string> dictTitleCols = new Dictionary<string, string>();
            // titleCols is passed here but is not used by TableColumns. It only chooses the joins
            // below.
            DataTable cols = TableColumns(int.Parse(User.Identity.Name), TableName, titleCols); //需要显示的各列信息
            if (cols.Rows.Count == 0)
                return null;
            sbFrom.Append(TableName);
            sbSelect.Append(string.Format("{0}.Id", TableName));
            // Only the first part of each table.field entry is looked at. Each of the three known
            // table names appends a fixed left-join chain upward from T_ST_MeterValue through
            // parentId links. Any other name adds no join.
            if (titleCols != "")
            {
                string[] arrCols = titleCols.Split(',');
                for (int i = 0; i < arrCols.Length; i++)
                {
                    string[] s = arrCols[i].Split('.');
                    if (!dictTitleCols.ContainsKey(s[0]))
                    {
                        switch (s[0])
                        {
                            case "T_ST_MeterUseInfo":
                                sbFrom.Append(" Left Join T_ST_MeterUseInfo On T_ST_MeterValue.parentId=T_ST_MeterUseInfo.Id");
                                dictTitleCols.Add("T_ST_MeterUseInfo", "");
                                break;
                            case "T_ST_CircuitMeterInfo":
                                sbFrom.Append(" Left Join T_ST_MeterUseInfo On T_ST_MeterValue.parentId=T_ST_MeterUseInfo.Id Left Join T_ST_CircuitMeterInfo On T_ST_MeterUseInfo.parentId=T_ST_CircuitMeterInfo.Id");
                                dictTitleCols.Add("T_ST_CircuitMeterInfo", "");
                                dictTitleCols.Add("T_ST_MeterUseInfo", "");
                                break;
                            case "T_BD_BuildBaseInfo":
                                sbFrom.Append(" Left Join T_ST_MeterUseInfo On T_ST_MeterValue.parentId=T_ST_MeterUseInfo.Id Left Join T_ST_CircuitMeterInfo On T_ST_MeterUseInfo.parentId=T_ST_CircuitMeterInfo.Id Left Join T_BD_BuildBaseInfo On T_ST_CircuitMeterInfo.parentId=T_BD_BuildBaseInfo.Id");
                                dictTitleCols.Add("T_BD_BuildBaseInfo", "");
                                dictTitleCols.Add("T_ST_CircuitMeterInfo", "");
                                dictTitleCols.Add("T_ST_MeterUseInfo", "");
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            // Unlike PageData, columns are qualified by their own CollectId rather than by
            // TableName, and date columns get no text conversion.
            foreach (DataRow col in cols.Rows)
            {
                if (col["CodeId"].ToString().Equals(""))
                {
                    sbSelect.Append(string.Format(",{1}.{0}", col["FieldName"].ToString(), col["CollectId"].ToString()));
                }
                else
                {
                    sbSelect.Append(string.Format(",{0}.{0}", col["FieldName"].ToString()));
                    switch (col["CodeId"].ToString().ToUpper())
                    {
                        // SUBJECTS shows F_Subject from T_Subjects in place of the stored id.
                        // Other CodeIds show sys_CodeItem descriptions, the same way PageData
                        // does.
                        case "SUBJECTS": //科室
                            sbFrom.Append(string.Format(" Left Join (Select Id Code, F_Subject {0} From T_Subjects) {0} On {1}.{0}={0}.Code", col["FieldName"].ToString(), col["CollectId"].ToString()));
                            break;
                        default:
                            sbFrom.Append(string.Format(" Left Join (Select Code,Description {0} From sys_CodeItem Where CodeId='{1}') {0} On {2}.{0}={0}.Code", col["FieldName"].ToString(), col["CodeId"].ToString(), col["CollectId"].ToString()));
                            break;
                    }
                }
            }

            //排序条件
            if (strOrder.Equals(""))
                strOrder = string.Format("Order By {0}.OrderId", TableName);
            else
                strOrder = string.Format("Order By {0}", strOrder);

            //构建条件
            if (!Where.Equals(""))
            {
                // Paging works by exclusion as in PageData. For example, page 2 with size 50 drops
                // the first 50 ids.
                if (pageNumber > 1)
                    strWhere = string.Format("Where {0} And {1}.id Not In (Select Top {3} {1}.id From {2} Where {0} {4})", Where, TableName, sbFrom.ToString(), ((pageNumber - 1) * pageSize).ToString(), strOrder);
                else
                    strWhere = string.Format("Where {0}", Where);
            }
            else
            {
                if (pageNumber > 1)
                    strWhere = string.Format("Where {0}.id Not In (Select Top {2} {0}.id From {1} {3})", TableName, sbFrom.ToString(), ((pageNumber - 1) * pageSize).ToString(), strOrder);
                else
                    strWhere = "";
            }

            //构建查询语句
            strSql = string.Format("Select Top {0} {1} From {2} {3} {4}", pageSize.ToString(), sbSelect.ToString(), sbFrom.ToString(), strWhere, strOrder);

            // The query always has Top pageSize, so a pageNumber of 0 does not return all rows
            // here, unlike in PageData.
            DataTable dt = sqlHelper.GetDataTable(strSql, paras);
            // The total is counted only for a non-empty page, with copies of the caller's
            // parameters.
            if (dt.Rows.Count > 0)
            {
                //查询记录总数
                if (Where.Equals(""))
                    strSql = string.Format("select count(*) from {0}", sbFrom);
                else
                    strSql = string.Format("select count(*) from {0} where {1}", sbFrom, Where);

                MySqlParameter[] paraTemp = new MySqlParameter[paras.Length];
                for (int i = 0; i < paraTemp.Length; i++)
                {
                    paraTemp[i] = new MySqlParameter(paras[i].ParameterName, paras[i].Value);
                }
                total = int.Parse(sqlHelper.GetOneVal(strSql, paraTemp));
            }
            return dt;
        }

        public DataTable QueryData_Pro(string proName, params MySqlParameter[] paras)
        {
            return sqlHelper.GetDataTable(proName, true, paras);
        }

        public DataTable QueryData_EnergyItem_Hour(string buildId, string timeHour)
        {
            // Lists every visible NHFL code item, ordered by OrderSame, left-joined to that
            // building's hourly results. Items with no result for the hour keep a null
            // F_EnergyValue. timeHour is compared with the start hour converted to a 13-character
            // text.
            string strSql = @"select Code,pCode,sys_CodeItem.Description F_EnergyItem,F_HourValue F_EnergyValue from sys_CodeItem Left Join (select * from View_EnergyItemHourResult where BuildId=@id and CONVERT(varchar(13),F_StartHour,20)=@time) View_EnergyItem On left(sys_CodeItem.Code+'00000',5)=View_EnergyItem.F_EnergyItemCode where CodeId='NHFL' and Visible=1 Order by sys_CodeItem.OrderSame";
            return sqlHelper.GetDataTable(strSql, new MySqlParameter("id", buildId), new MySqlParameter("time", timeHour));
        }


        /// <summary>
        /// 返回编辑表单的 Json 数据
        /// </summary>
        /// <param name="editType">update,append</param>
        /// <param name="table"></param>
        /// <param name="id"></param>
        public string JsonEditForm(string editType, string table, string id)
        {
            // Returns a JSON object with formstring (HTML rows), textfields and multicodefields.
            // The two field lists are themselves serialized JSON strings inside it. An update also
            // adds editdata, another JSON string.
            DataTable dt = TableColumns(table);
            StringBuilder sbForm = new StringBuilder();
            string jsonTextFields, jsonMulti, strLine;
            JavaScriptSerializer js = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
            ArrayList jsonTextData = new ArrayList();
            ArrayList jsonMultiData = new ArrayList();
            ArrayList jsonPhotoData = new ArrayList();
            Dictionary<string, string> d;
            string jsonResult;
            foreach (DataRow r in dt.Rows)
            {
                // PHOTO fields are left out of the form, as they are left out of the grid.
                if (r["FieldType"].ToString().ToUpper() == "PHOTO")
                    continue;
                // A negative id marks a new record, so every field becomes modifiable. Otherwise
                // the row's Modify flag decides. A non-numeric id makes int.Parse throw.
                EditField e = new EditField(r) { Modify = int.Parse(id) < 0 || Common.ObjectToBool(r["Modify"]) };
                // Description and the EditField markup are placed into the HTML unencoded.
                strLine = string.Format("<tr><td class=\"edit-td-title\">{0}</td><td class=\"edit-td-value\">{1}</td></tr>", r["Description"].ToString(), e.Json);
                // Multi-select code fields and TEXT fields are listed by name so the client can
                // handle them separately.
                if (e.CodeMulti)
                {
                    d = new Dictionary<string, string>();
                    d["field"] = r["FieldName"].ToString();
                    jsonMultiData.Add(d);
                }
                if (r["FieldType"].ToString().ToUpper().Equals("TEXT"))
                {
                    d = new Dictionary<string, string>();
                    d["field"] = r["FieldName"].ToString();
                    jsonTextData.Add(d);
                }
                sbForm.Append(strLine);
            }
            d = new Dictionary<string, string>();
            d["formstring"] = sbForm.ToString();
            jsonTextFields = js.Serialize(jsonTextData);
            d.Add("textfields", jsonTextFields);
            jsonMulti = js.Serialize(jsonMultiData);
            d.Add("multicodefields", jsonMulti);
            // Only the update mode loads current values, which come from JsonEditFormData.
            if (editType.Equals("update"))
            {
                strLine = JsonEditFormData(table, id);
                d.Add("editdata", strLine);
            }
            jsonResult = js.Serialize(d);
            return jsonResult;
        }
        /// <summary>
        /// Serializes one record as a flat name-to-string JSON map, limited to the user's enabled
        /// columns. Dates are written in fixed text formats.
        /// </summary>
        public string JsonEditFormData(string table, string id)
        {
            DataTable dt = TableColumns(table);
            Dictionary<string, string> dictColumns = new Dictionary<string, string>();
            string fieldName;
            string fieldType;
            foreach (DataRow r in dt.Rows)
            {
                // Keys are upper-cased so that database column names match metadata names whatever
                // their case.
                dictColumns.Add(r["FieldName"].ToString().ToUpper(), r["FieldType"].ToString().ToUpper());
            }
            DataTable edit = TableRow(table, int.Parse(id));
            Dictionary<string, string> keyvalue = new Dictionary<string, string>();
            // An invalid table makes TableRow return null, which gives an empty string rather than
            // JSON.
            if (edit == null)
                return "";
            // No matching row, or more than one, gives "{}".
            if (edit.Rows.Count == 1)
            {
                foreach (DataColumn c in edit.Columns)
                {
                    fieldName = c.ColumnName.ToUpper();
                    // Empty values, including DBNull whose text is empty, are left out. So are
                    // columns not in the user's column list.
                    if (edit.Rows[0][c].ToString() != "" && dictColumns.ContainsKey(fieldName))
                    {
                        fieldType = dictColumns[fieldName];
                        switch (fieldType)
                        {
                            case "DATE":
                            case "DATETEXT":
                                // The cast requires the column to hold DateTime values, and other
                                // types throw InvalidCastException. For example, a date value
                                // gives 2020-01-31 style text.
                                keyvalue.Add(c.ColumnName, ((DateTime)edit.Rows[0][c]).ToString("yyyy-MM-dd"));
                                break;
                            case "DATETIME":
                            case "DATETIMETEXT":
                                keyvalue.Add(c.ColumnName, ((DateTime)edit.Rows[0][c]).ToString("yyyy-MM-dd HH:mm:ss"));
                                break;
                            default:
                                // Keys keep the database column's own case, not the upper-cased
                                // lookup key.
                                keyvalue.Add(c.ColumnName, edit.Rows[0][c].ToString());
                                break;
                        }
                    }
                }
            }
            JavaScriptSerializer js = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
            string jsonResult = js.Serialize(keyvalue);
            return jsonResult;
        }
        /// <summary>
        /// 返回编码对象数组
        /// </summary>
        /// <param name="strCodeId"></param>
        /// <returns></returns>
        public DataTable CodeData(string strCodeId, bool none = false)
        {
            // Every branch returns the same shape: Code, pCode, Description, SearchCode, OrderSame
            // and Visible. The tree code and the "none" row below rely on these columns. The id is
            // matched case-insensitively.
            string strSQL = "Select * From sys_CodeItem Where CodeId=@id";
            DataTable dt;
            switch (strCodeId.ToUpper())
            {
                case "USER": //选择用户时
                    // USER, YHJS, SYS_FUNCTION, WZ and GS read other tables and rename their
                    // columns into the code shape. Only SYS_FUNCTION fills pCode, so only it
                    // yields a nested tree.
                    strSQL = "Select Cast(Id as char) as Code , '' as pCode , UserName as Description , '' as SearchCode , OrderId OrderSame , 1 as Visible From user_main Order by OrderId";
                    dt = sqlHelper.GetDataTable(strSQL);
                    break;
                case "YHJS": //角色
                    strSQL = "Select Cast(Id as char) as Code , '' as pCode , RoleName as Description , '' as SearchCode , OrderId OrderSame , 1 as Visible From user_Role Order by OrderId";
                    dt = sqlHelper.GetDataTable(strSQL);
                    break;
                case "SYS_FUNCTION": //菜单编码
                    strSQL = "Select FunId as Code , pId as pCode , FunName as Description , '' as SearchCode , OrderSame , 1 as Visible From sys_Function Order by OrderSame";
                    dt = sqlHelper.GetDataTable(strSQL);
                    break;
                case "WZ":
                    strSQL = "Select id as Code , '' as pCode , mc as Description , '' as SearchCode , id OrderSame , CAST(1 as bit) as Visible From t_place Order by oid";
                    dt = sqlHelper.GetDataTable(strSQL);
                    break;
                case "GS":
                    strSQL = "Select id as Code , '' as pCode , mc as Description , '' as SearchCode , id OrderSame , CAST(1 as bit) as Visible From t_company Order by oid";
                    dt = sqlHelper.GetDataTable(strSQL);
                    break;
                default:
                    // Any other id reads its visible items from sys_CodeItem.
                    strSQL = "Select * From sys_CodeItem Where CodeId=@id And Visible=1";
                    dt = sqlHelper.GetDataTable(strSQL, new MySqlParameter("id", strCodeId));
                    break;
            }
            // Adds a catch-all entry with code -1 and an empty pCode, so it becomes a root node.
            // Column names here differ in case from the selected ones. DataTable lookup by name
            // ignores case when only one column matches.
            if (none)
            {
                DataRow r = dt.NewRow();
                dt.Rows.Add(r);
                r["code"] = "-1";
                r["pCode"] = "";
                r["description"] = "全部";
                r["ordersame"] = 0;
                r["Visible"] = true;
            }
            // A DataRelation can only be added when the table belongs to a DataSet, so dt is first
            // placed in a new one. Relation "code" links each row's pCode to a parent Code without
            // creating constraints. Any exception is swallowed, and dt is returned without the
            // relation.
            try
            {
                if (dt.Rows.Count > 0)
                {
                    DataSet ds = new DataSet();
                    ds.Tables.Add(dt);
                    dt.ParentRelations.Add("code", dt.Columns["Code"], dt.Columns["pCode"], false);
                }
            }
            catch { }
            return dt;
        }
        /// <summary>
        /// 编码内容转换成Json字符串
        /// </summary>
        /// <param name="strCodeId"></param>
        /// <returns></returns>
        public string jsonCode(string strCodeId)
        {
            // Defaults to no preselected code and no catch-all entry.
            return jsonCode(strCodeId, "", false);
        }
        /// <summary>
        /// 编码内容转换成Json字符串
        /// </summary>
        /// <param name="strCodeId"></param>
        /// <returns></returns>
        public string jsonCode(string strCodeId, bool none = false)
        {
            return jsonCode(strCodeId, "", none);
        }
        /// <summary>
        /// 编码内容转换成Json字符串
        /// </summary>
        /// <param name="strCodeId"></param>
        /// <param name="selectCode">选定</param>
        /// <returns></returns>
        public string jsonCode(string strCodeId, string selectCode, bool none = false)
        {
            // Adds a select marker to each row. It is 2 when the row's Code equals selectCode and
            // 1 when selectCode starts with the Code, which marks an ancestor by prefix. Otherwise
            // it is 0. For example, with selectCode 0102, row 01 gets 1, row 0102 gets 2 and row
            // 02 gets 0.
            DataTable t = CodeData(strCodeId, none);
            t.Columns.Add("select", typeof(int));
            foreach (DataRow r in t.Rows)
            {
                if (selectCode.StartsWith(r["Code"].ToString()))
                    r["select"] = r["Code"].ToString().Equals(selectCode) ? 2 : 1;
                else
                    r["select"] = 0;
            }
            // Roots are rows with a null or empty pCode, sorted by OrderSame. Their descendants
            // are reached through the relation in treeNode.
            DataRow[] rows = t.Select("IsNull(pCode,'')=''", "OrderSame");
            return getJson(rows);
        }
        /// <summary>
        /// Joins the TreeNode JSON of the rows into "[...]" and removes the final comma. No rows
        /// gives an empty string, not "[]", which treeNode relies on to skip leaf children.
        /// </summary>
        private string getJson(DataRow[] rows)
        {
            StringBuilder sb = new StringBuilder();
            TreeNode t;
            if (rows.Length != 0)
            {
                sb.Append("[");
                foreach (DataRow dr in rows)
                {
                    t = treeNode(dr);
                    // A row with an empty Code, such as one from an empty SearchCode-style entry,
                    // gets the icon-null icon.
                    if (dr["Code"].ToString() == "")
                        t.iconCls = "icon-null";
                    sb.Append(string.Format("{0},", t.Json));
                }
                sb.Remove(sb.Length - 1, 1);
                sb.Append("]");
            }
            return sb.ToString();
        }
        /// <summary>
        /// Builds one tree node and recurses into its children through relation "code". Child order
        /// follows row order in the table, because only roots are sorted.
        /// </summary>
        private TreeNode treeNode(DataRow dr)
        {
            TreeNode t = new TreeNode(dr["Code"].ToString(), dr["Description"].ToString());
            // Any selected node, or any ancestor of one (select 1), is expanded, and only the
            // exact match (select 2) is checked.
            if (Convert.ToUInt16(dr["select"]) >= 1)
                t.state = TreeNode.NodeState.open;
            if (Convert.ToUInt16(dr["select"]) == 2)
                t.Checked = true;
            DataRow[] rows = dr.GetChildRows("code");
            if (rows.Length != 0)
            {
                t.children = getJson(rows);
            }
            return t;
        }
        /// <summary>
        /// 交换数据排序
        /// </summary>
        /// <param name="table"></param>
        /// <param name="rowId1"></param>
        /// <param name="rowId2"></param>
        /// <returns></returns>
        public bool SortSwap(string table, int rowId1, int rowId2)
        {
            // Swaps the OrderId values of two rows, for example 3 and 5 become 5 and 3. It
            // succeeds only when both ids exist and are different, and UpdateBatch reports exactly
            // 2 rows changed.
            if (!ValidateTableName(table))
                return false;
            string strSql = string.Format("select Id,OrderId from {0} where id=@id1 or id=@id2", table);
            DataTable dt = sqlHelper.GetDataTable(strSql, new MySqlParameter("id1", rowId1), new MySqlParameter("id2", rowId2));
            // Id is made the primary key before the changed table is handed to UpdateBatch.
            dt.PrimaryKey = new DataColumn[] { dt.Columns[0] };
            if (dt.Rows.Count == 2)
            {
                int t = Convert.ToInt32(dt.Rows[0]["OrderId"]);
                dt.Rows[0]["OrderId"] = dt.Rows[1]["OrderId"];
                dt.Rows[1]["OrderId"] = t;
                return sqlHelper.UpdateBatch(dt) == 2;
            }
            else
                return false;
        }
        /// <summary>
        /// 删除一行数据
        /// </summary>
        /// <param name="funcid"></param>
        /// <param name="rowId"></param>
        /// <param name="strInfo">删除出错时返回错误信息</param>
        /// <returns></returns>
        public bool DataRemoveRow(string funcid, int rowId, out string strInfo)
        {
            // Deletes one row from the table bound to the function. A funcid without a funtable
            // option throws KeyNotFoundException, and any exception ends in the generic error
            // message.
            try
            {
                strInfo = "";
                string strSql;
                sysFunction f = new sysFunction();
                Dictionary<string, string> gridOptions = f.getGridOptions(funcid);
                string tb = gridOptions["funtable"];
                if (!ValidateTableName(tb))
                {
                    strInfo = "数据表不存在！";
                    return false;
                }
                strSql = string.Format("delete from {0} where id=@id", tb);
                // The affected-row count is not checked, so an id with no row still returns true.
                sqlHelper.ExecNonQuery(strSql, new MySqlParameter("id", rowId));
                return true;
            }
            catch
            {
                strInfo = "删除数据时出错！";
                return false;
            }
        }
        /// <summary>
        /// 保存表单数据
        /// </summary>
        /// <param name="editType">update,append</param>
        /// <param name="MainTable">是否主表</param>
        /// <param name="dictionary">编辑数据项</param>
        /// <returns></returns>
        public string SaveFormData(string editType, string funcid, bool MainTable, int id, Dictionary<string, string> dictionary)
        {
            // Saves a form in steps: resolve the function's table, require it to be a known table
            // with CollectType table, and load the metadata. Then start from a new row (append) or
            // the existing row (update), copy only changed, permitted values into it, and insert
            // or update. Any exception gives the generic failure message.
            try
            {
                bool result = false;
                sysFunction f = new sysFunction();
                Dictionary<string, string> gridOptions = f.getGridOptions(funcid);
                string tb = gridOptions["funtable"];
                if (!ValidateTableName(tb))
                    return "数据提交失败";

                if (!IsSaveTable(tb))
                    return "数据提交失败";

                DataTable dt = TableColumns(tb);
                // Keying metadata by FieldName lets each data column find its definition with
                // Rows.Find.
                dt.PrimaryKey = new DataColumn[] { dt.Columns["FieldName"] };
                DataRow r;
                DataTable edit;
                if (editType.ToLower() == "append")
                {
                    // On append, id is the parent id for a child table. On update, it is the row's
                    // own id.
                    edit = TableNewRow(tb, MainTable, id);
                    if (tb.ToLower() == "user_main")
                    {
                        // New users are rejected when the UserId login is already taken. Otherwise
                        // the stored password is set to a fixed initial value through
                        // Common.PasswordFromString.
                        int count = int.Parse(sqlHelper.GetOneVal("select count(*) from user_main where UserId=@id", new MySqlParameter("id", dictionary["UserId"])));
                        if (count > 0)
                            return string.Format("登录名【{0}】已存在", dictionary["UserId"]);
                        edit.Rows[0]["pwd"] = Common.PasswordFromString("123456");
                    }
                }
                else
                {
                    edit = TableRow(tb, id);
                    edit.PrimaryKey = new DataColumn[] { edit.Columns["id"] };
                }
                if (edit.Rows.Count == 1)
                {
                    DataRow rowEdit = edit.Rows[0];
                    foreach (DataColumn c in edit.Columns)
                    {
                        // Columns not among the user's enabled fields are skipped. On update,
                        // fields whose Modify is false are skipped too, but an append writes every
                        // field.
                        r = dt.Rows.Find(c.ColumnName);
                        if (r == null)
                            continue;
                        if (!(bool)r["Modify"] && !editType.ToLower().Equals("append"))
                            continue;
                        if (dictionary.ContainsKey(c.ColumnName))
                        {
                            // An empty submitted value clears the column to DBNull.
                            if (dictionary[c.ColumnName].ToString() == "")
                            {
                                if (!rowEdit[c].Equals(System.DBNull.Value))
                                    rowEdit[c] = DBNull.Value;
                            }
                            else
                            {
                                // Values are compared in the column's own type and assigned only
                                // when they differ. This keeps unchanged columns unmodified in the
                                // row. A value that cannot be converted throws and is caught as a
                                // failure.
                                switch (c.DataType.ToString())
                                {
                                    case "System.DateTime":
                                        // A null date is first set to today only so the comparison
                                        // has a value. The submitted date then overwrites it
                                        // unless it is today's date.
                                        if (rowEdit[c].Equals(System.DBNull.Value))
                                            rowEdit[c] = DateTime.Today;
                                        if (!Convert.ToDateTime(rowEdit[c]).Equals(Convert.ToDateTime(dictionary[c.ColumnName])))
                                            rowEdit[c] = Convert.ToDateTime(dictionary[c.ColumnName]);
                                        break;
                                    case "System.Int32":
                                        if (rowEdit[c].Equals(System.DBNull.Value))
                                            rowEdit[c] = 0;
                                        if (!Convert.ToInt32(rowEdit[c]).Equals(Convert.ToInt32(dictionary[c.ColumnName])))
                                            rowEdit[c] = Convert.ToInt32(dictionary[c.ColumnName]);
                                        break;
                                    case "System.Decimal":
                                        if (rowEdit[c].Equals(System.DBNull.Value))
                                            rowEdit[c] = 0;
                                        if (!Convert.ToDecimal(rowEdit[c]).Equals(Convert.ToDecimal(dictionary[c.ColumnName])))
                                            rowEdit[c] = Convert.ToDecimal(dictionary[c.ColumnName]);
                                        break;
                                    default:
                                        // RoleFunc on user_role is stored with commas around it,
                                        // so "3,5" is saved as ",3,5,".
                                        if (tb.ToLower() == "user_role" && c.ColumnName == "RoleFunc" && dictionary[c.ColumnName] != "")
                                        {
                                            dictionary[c.ColumnName] = "," + dictionary[c.ColumnName] + ",";
                                        }
                                        if (rowEdit[c].ToString() != dictionary[c.ColumnName].ToString())
                                            rowEdit[c] = dictionary[c.ColumnName];
                                        break;
                                }
                            }
                        }
                    }
                    // The new row from TableNewRow is still in the Added state, so it is inserted.
                    // An existing row is updated, and any count of 0 or more counts as success.
                    if (edit.Rows[0].RowState == DataRowState.Added)
                        result = sqlHelper.InsertDataBatch(edit);
                    else
                        result = sqlHelper.UpdateBatch(edit) >= 0;
                }
                // When the row count is not exactly 1, nothing is saved and the not-updated
                // message is returned.
                return result ? "success" : "未更新任何数据";
            }
            catch
            {
                return "数据提交失败";
            }
        }
        /// <summary>
        /// 返回母表
        /// </summary>
        /// <param name="strTable"></param>
        /// <returns></returns>
        private string getParentTableName(string strTable)
        {
            // Reads the parentTable column of the collection's sys_Collect row.
            string strSql = "SELECT parentTable FROM sys_Collect WHERE CollectId=@tb";
            return sqlHelper.GetOneVal(strSql, new MySqlParameter("tb", strTable));
        }
        /// <summary>
        /// 验证数据表名称
        /// </summary>
        /// <param name="strTableName"></param>
        /// <returns></returns>
        public bool ValidateTableName(string strTableName)
        {
            // A collection of type custom passes without a physical table. Any other name must
            // appear in "show tables" for the current database. The parameter passed with that
            // query has no placeholder to bind to.
            string strSql = "select collectType from sys_collect where collectid=@tb";
            string strType = sqlHelper.GetOneVal(strSql, new MySqlParameter("tb", strTableName));
            bool result = false;
            switch (strType.ToLower())
            {
                case "custom":
                    result = true;
                    break;
                default:
                    strSql = "show tables";
                    DataTable dt = sqlHelper.GetDataTable(strSql, new MySqlParameter("tb", strTableName));
                    // Keying the table list by its single name column lets Rows.Find check the
                    // name directly.
                    dt.PrimaryKey = new DataColumn[] { dt.Columns[0] };
                    result = dt.Rows.Find(strTableName) != null;
                    break;
            }
            return result;
        }
        /// <summary>
        /// 排序验证
        /// </summary>
        /// <param name="strOrder"></param>
        /// <returns></returns>
        public bool ValidateOrder(string strOrder)
        {
            // Accepts an empty order. Otherwise each comma-separated term may have only asc or
            // desc as a direction. Its field name, the text after the dot in table.field, must be
            // found by name in sys.columns. For example, "T.OrderId desc,Name" checks OrderId and
            // then Name. Any exception gives false.
            try
            {
                if (strOrder.Trim().Length == 0)
                    return true;
                MySqlParameter[] paras = new MySqlParameter[1];
                string strSql = "select count(*) from sys.columns where name=@fld";
                string result;
                string errInfo;
                string[] orders = strOrder.Trim().Split(',');
                foreach (string s in orders)
                {
                    string[] o = s.Trim().Split(' ');
                    if (o.Length > 1)
                    {
                        if (!o[1].Trim().ToLower().Equals("asc") && !o[1].Trim().ToLower().Equals("desc"))
                            return false;
                    }
                    o = o[0].Split('.');
                    // For table.field the second part is checked. A bare name is checked as it is.
                    paras[0] = new MySqlParameter("fld", o.Length.Equals(1) ? o[0] : o[1]);
                    result = sqlHelper.GetOneVal(strSql, out errInfo, paras);
                    if (int.Parse(result).Equals(0))
                        return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// 是否主表或业务表
        /// </summary>
        /// <param name="strTableName"></param>
        /// <returns></returns>
        public bool IsSaveTable(string strTableName)
        {
            string strSql = "select CollectType from sys_Collect where CollectId=@tb";
            string errInfo;
            // Only the exact, case-sensitive text table counts as savable. Other collection types
            // are refused by SaveFormData.
            return sqlHelper.GetOneVal(strSql, out errInfo, new MySqlParameter("tb", strTableName)).Equals("table");
        }
        /// <summary>
        /// 返回父字段
        /// </summary>
        /// <param name="strTableName"></param>
        /// <returns></returns>
        public string getParentField(string strTableName)
        {
            // Reads the parentField column of the collection's sys_Collect row. Any error text
            // from the helper is not used.
            string strSql = "select parentField from sys_Collect where CollectId=@tb";
            string errInfo;
            return sqlHelper.GetOneVal(strSql, out errInfo, new MySqlParameter("tb", strTableName));
        }
    }
}
