// Stand-in for DBHelper.sqlHelper, which the callers use for a SQL Server database. No SQL Server
// can be had here: it takes SqlParameter values and runs the same statements on the one MariaDB
// database of the "Active" connection string through DBHelper.MySql, so SQL Server's dialect in
// its statements fails there and is logged (or thrown, as MySql does).
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MySql.Data.MySqlClient;

namespace DBHelper
{
    public class sqlHelper
    {
        private readonly MySql db;

        public sqlHelper(string connectionString)
        {
            db = new MySql(connectionString, "sqlHelper");
        }

        public string getOneVal(string sql, out string err, params SqlParameter[] paras)
        {
            return db.GetOneVal(sql, out err, ToMySql(paras));
        }

        public DataTable getDataTable(string sql, params SqlParameter[] paras)
        {
            return db.GetDataTable(sql, ToMySql(paras));
        }

        public bool execNonQuery(string sql, params SqlParameter[] paras)
        {
            return db.ExecNonQuery(sql, ToMySql(paras));
        }

        public int execNonQuery(string sql, out string err, params SqlParameter[] paras)
        {
            return db.Execute(sql, out err, ToMySql(paras));
        }

        private static MySqlParameter[] ToMySql(SqlParameter[] paras)
        {
            return paras.Select(p => new MySqlParameter(p.ParameterName, p.Value)).ToArray();
        }
    }
}
