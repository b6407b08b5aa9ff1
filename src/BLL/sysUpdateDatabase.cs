/*
 * Builds SQL Server table definitions from metadata and stores per-user grid column settings,
 * using the sqlHelper wrapper with SqlClient parameters. CreateTable reads sys_Collect to choose
 * between a main-table and a child-table layout. It then appends one nullable column per sys_item
 * row in ordersame order and ends with a clustered primary key on Id. The SaveItemDisplay
 * overloads update the signed-in user's user_Item row, found by Page.User.Identity.Name, CollectId
 * and FieldName, setting visibility, sort order or both.
 */
using DBHelper;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace TORNEBEX.BLL
{
    public class sysUpdateDatabase:System.Web.UI.Page
    {
        /// <summary>
        /// SQL Server helper, unlike the MySQL helper UserInfo uses.
        /// </summary>
        sqlHelper sqlHelper = new sqlHelper(Glo.dbo_ConnectionString);

        /// <summary>
        /// 根据功能关联的字段定义，自动创建数据表
        /// </summary>
        /// <param name="strTableName">数据表名称</param>
        /// <returns>创建数据表的执行结果；如未找到功能定义，则返回false。</returns>
        public bool CreateTable(string strTableName)
        {
            string strSql = "select MainTable from sys_Collect where CollectId=@tb";
            SqlParameter[] myPara = new SqlParameter[]{
                new SqlParameter("tb",SqlDbType.VarChar){Value=strTableName}
            };

            // The MainTable flag is compared as lower-cased text. Only 'true' and 'false' go on;
            // any other value returns false before any DDL is built.
            string strIsMainTable = sqlHelper.getOneVal(strSql, out strSql, myPara);
            StringBuilder strCreate = new StringBuilder();
            switch (strIsMainTable.ToLower())
            {
                case "true":
                    // Main tables get Id and OrderId; child tables also get parentId and Status.
                    // Id is an identity column starting at 1 and stepping by 1.
                    strCreate.Append(string.Format("CREATE TABLE [{0}]([Id] [int] IDENTITY(1,1) NOT NULL,[OrderId] [int] NULL,", strTableName));
                    break;
                case "false":
                    strCreate.Append(string.Format("CREATE TABLE [{0}]([Id] [int] IDENTITY(1,1) NOT NULL,[parentId] [int] NULL,[OrderId] [int] NULL,[Status] [varchar](10) NULL,", strTableName));
                    break;
                default:
                    return false;

            }
            /*
             *FieldLen 字符类型字段长度，FieldDec数值类型字段小数位
             */
            strSql = "select * from sys_item where CollectId=@tb order by ordersame";
            // New parameter array for the second query.
            myPara = new SqlParameter[]{
                new SqlParameter("tb",SqlDbType.VarChar){Value=strTableName}
            };
            DataTable dt = sqlHelper.getDataTable(strSql, myPara);
            foreach (DataRow dr in dt.Rows)
            {
                // Each sys_item row becomes one nullable column, and its type is matched
                // case-insensitively and written lower-cased. Example: FieldName Price, numeric,
                // FieldLen 18, FieldDec 2 gives [Price] [numeric](18,2) NULL,. TEXT becomes
                // varchar(MAX) and IMAGE becomes varbinary(MAX). Any other type adds no column.
                switch (dr["FieldType"].ToString().ToUpper())
                {
                    case "VARCHAR":
                        strCreate.Append(string.Format("[{0}] [{1}]({2}) NULL,", dr["FieldName"].ToString(), dr["FieldType"].ToString().ToLower(), dr["FieldLen"].ToString()));
                        break;
                    case "INT":
                    case "DATETIME":
                        strCreate.Append(string.Format("[{0}] [{1}] NULL,", dr["FieldName"].ToString(), dr["FieldType"].ToString().ToLower()));
                        break;
                    case "NUMERIC":
                        strCreate.Append(string.Format("[{0}] [{1}]({2},{3}) NULL,", dr["FieldName"].ToString(), dr["FieldType"].ToString().ToLower(), dr["FieldLen"].ToString(), dr["FieldDec"].ToString()));
                        break;
                    case "TEXT":
                        strCreate.Append(string.Format("[{0}] [varchar](MAX) NULL,", dr["FieldName"].ToString()));
                        break;
                    case "IMAGE":
                        strCreate.Append(string.Format("[{0}] [varbinary](MAX) NULL,", dr["FieldName"].ToString()));
                        break;
                    default:
                        break;
                }
            }
            // Every column fragment ends with a comma, so this constraint closes both the column
            // list and the statement. With no sys_item rows, the table still gets its fixed
            // columns and the key.
            strCreate.Append(string.Format("CONSTRAINT [PK_{0}] PRIMARY KEY CLUSTERED ([Id]))", strTableName));
            return sqlHelper.execNonQuery(strCreate.ToString());
        }

        #region SaveDataGridFunction 保存个人数据字段的排序功能及显示状态
        public void SaveItemDisplay(string CollectId, string FieldName, bool isVisible)
        {
            string uid = User.Identity.Name;

            // The join limits the update to user_Item rows whose parentId is the signed-in user's
            // Id. When nothing matches, no row changes, and the result is discarded either way.
            string strSql = "Update user_Item Set DataGridVisible=@DataGridVisible From user_Main inner join user_Item on user_Main.Id=user_Item.parentId Where user_Main.Id=@uid And CollectId=@CollectId And FieldName=@FieldName";
            SqlParameter[] myPara = new SqlParameter[]{
                    new SqlParameter("uid",uid),
                    new SqlParameter("CollectId",CollectId),
                    new SqlParameter("FieldName",FieldName),
                    new SqlParameter("DataGridVisible",isVisible),
               };
            sqlHelper.execNonQuery(strSql, out strSql, myPara);
        }

        public void SaveItemDisplay(string CollectId, string FieldName, int OrderSame)
        {
            string uid = User.Identity.Name;

            // Same join, setting only the column's sort position.
            string strSql = "Update user_Item Set OrderSame=@OrderSame From user_Main inner join user_Item on user_Main.Id=user_Item.parentId Where user_Main.Id=@uid And CollectId=@CollectId And FieldName=@FieldName";
            SqlParameter[] myPara = new SqlParameter[]{
                    new SqlParameter("uid",uid),
                    new SqlParameter("CollectId",CollectId),
                    new SqlParameter("FieldName",FieldName),
                    new SqlParameter("OrderSame",OrderSame),
               };
            sqlHelper.execNonQuery(strSql, out strSql, myPara);
        }

        public void SaveItemDisplay(string CollectId, string FieldName, int OrderSame, bool isVisible)
        {
            string uid = User.Identity.Name;

            // Sets sort position and visibility together in one statement.
            string strSql = "Update user_Item Set OrderSame=@OrderSame,DataGridVisible=@DataGridVisible From user_Main inner join user_Item on user_Main.Id=user_Item.parentId Where user_Main.Id=@uid And CollectId=@CollectId And FieldName=@FieldName";
            SqlParameter[] myPara = new SqlParameter[]{
                    new SqlParameter("uid",uid),
                    new SqlParameter("CollectId",CollectId),
                    new SqlParameter("FieldName",FieldName),
                    new SqlParameter("OrderSame",OrderSame),
                    new SqlParameter("DataGridVisible",isVisible)
               };
            sqlHelper.execNonQuery(strSql, out strSql, myPara);
        }
        #endregion


    }
}
