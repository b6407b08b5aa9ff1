// Stand-in for DBHelper.sqlHelper, which the callers use for a SQL Server database. No SQL Server
// can be had here: it takes SqlParameter values, rewrites the SQL Server constructs of its callers'
// statements (ToMariaDb) and runs them on the one MariaDB database of the "Active" connection
// string through DBHelper.MySql; what it does not rewrite fails there and is logged (or thrown, as
// MySql does).
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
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
            return db.GetOneVal(ToMariaDb(sql), out err, ToMySql(paras));
        }

        public DataTable getDataTable(string sql, params SqlParameter[] paras)
        {
            return db.GetDataTable(ToMariaDb(sql), ToMySql(paras));
        }

        public bool execNonQuery(string sql, params SqlParameter[] paras)
        {
            return db.ExecNonQuery(ToMariaDb(sql), ToMySql(paras));
        }

        public int execNonQuery(string sql, out string err, params SqlParameter[] paras)
        {
            return db.Execute(ToMariaDb(sql), out err, ToMySql(paras));
        }

        private static MySqlParameter[] ToMySql(SqlParameter[] paras)
        {
            return paras.Select(p => new MySqlParameter(p.ParameterName, p.Value)).ToArray();
        }

        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        /// <summary>
        /// SQL Server constructs and what MariaDB says for them, in the order they are applied.
        /// </summary>
        private static readonly string[][] Rewrites =
        {
            // "[col] [type]" in a column definition: the type is a keyword, not a quoted name.
            new[] { @"\[(\w+)\](\s+)\[(\w+)\]", "`$1`$2$3" },
            // [name] quoting.
            new[] { @"\[([^\]]+)\]", "`$1`" },
            // IDENTITY(seed,step) columns: MariaDB counts from 1 by 1.
            new[] { @"\bIDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", "AUTO_INCREMENT" },
            new[] { @"\bvarchar\s*\(\s*MAX\s*\)", "longtext" },
            new[] { @"\bvarbinary\s*\(\s*MAX\s*\)", "longblob" },
            new[] { @"\bPRIMARY\s+KEY\s+CLUSTERED\b", "PRIMARY KEY" },
            // Style 20 is yyyy-mm-dd hh:mi:ss, which is how MariaDB casts a datetime to text.
            new[] { @"\bCONVERT\s*\(\s*varchar\s*(\(\s*\d+\s*\))?\s*,\s*([^,()]+?)\s*,\s*20\s*\)", "CAST($2 AS CHAR$1)" },
            // UPDATE t SET .. FROM joins WHERE ..: t is one of the joined tables.
            new[] { @"^\s*UPDATE\s+\S+\s+SET\s+(.+?)\s+FROM\s+(.+?)(\s+WHERE\s+.*)?$", "UPDATE $2 SET $1$3" },
        };

        private static string ToMariaDb(string sql)
        {
            foreach (string[] r in Rewrites)
                sql = Regex.Replace(sql, r[0], r[1], Options);
            // An INSERT's column names are quoted: MariaDB reserves more words (explain) than SQL Server.
            return Regex.Replace(sql, @"^(\s*INSERT\s+INTO\s+\S+\s*)\(([^)]*)\)", m => m.Groups[1].Value + "("
                + string.Join(",", m.Groups[2].Value.Split(',').Select(c => "`" + c.Trim().Trim('`') + "`")) + ")", Options);
        }
    }
}
