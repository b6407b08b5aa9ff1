// Stand-in for the DBHelper library, which is published nowhere: only the members TORNEBEX
// calls, written from its callers over MySql.Data. Errors are written to standard error under
// LogSource; the overloads with an "out string" error give that text instead of throwing.
using System;
using System.Data;
using MySql.Data.MySqlClient;

namespace DBHelper
{
    public class MySql
    {
        private readonly string connectionString;

        public MySql(string connectionString) : this(connectionString, "") { }

        public MySql(string connectionString, string logSource)
        {
            this.connectionString = connectionString;
            LogSource = logSource;
        }

        public string LogSource { get; set; }

        public DataTable GetDataTable(string sql, params MySqlParameter[] paras)
        {
            return GetDataTable(sql, false, paras);
        }

        /// <summary>
        /// Reads a result into a table named after the table its first column comes from, so that
        /// InsertDataBatch and UpdateBatch can write it back.
        /// </summary>
        public DataTable GetDataTable(string sql, bool isProcedure, params MySqlParameter[] paras)
        {
            return Run(sql, isProcedure, paras, cmd =>
            {
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    DataTable schema = reader.GetSchemaTable();
                    DataTable dt = new DataTable(schema != null && schema.Rows.Count > 0 ? schema.Rows[0]["BaseTableName"].ToString() : "Table");
                    for (int i = 0; i < reader.FieldCount; i++)
                        dt.Columns.Add(dt.Columns.Contains(reader.GetName(i)) ? reader.GetName(i) + i : reader.GetName(i), reader.GetFieldType(i));
                    object[] values = new object[reader.FieldCount];
                    while (reader.Read())
                    {
                        reader.GetValues(values);
                        dt.Rows.Add(values);
                    }
                    dt.AcceptChanges();
                    return dt;
                }
            });
        }

        /// <summary>
        /// The first column of the first row as text; "" where there is no value.
        /// </summary>
        public string GetOneVal(string sql, params MySqlParameter[] paras)
        {
            return Run(sql, false, paras, cmd =>
            {
                object value = cmd.ExecuteScalar();
                return value == null || value == DBNull.Value ? "" : value.ToString();
            });
        }

        public string GetOneVal(string sql, out string err, params MySqlParameter[] paras)
        {
            try
            {
                err = "";
                return GetOneVal(sql, paras);
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return "";
            }
        }

        /// <summary>
        /// Whether the statement ran; a failed statement is logged, not thrown.
        /// </summary>
        public bool ExecNonQuery(string sql, params MySqlParameter[] paras)
        {
            string err;
            return ExecNonQuery(sql, out err, paras);
        }

        public bool ExecNonQuery(string sql, out string err, params MySqlParameter[] paras)
        {
            return Execute(sql, out err, paras) >= 0;
        }

        /// <summary>
        /// Rows affected, or -1 with the error text where the statement failed.
        /// </summary>
        internal int Execute(string sql, out string err, MySqlParameter[] paras)
        {
            try
            {
                err = "";
                return Run(sql, false, paras, cmd => cmd.ExecuteNonQuery());
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return -1;
            }
        }

        /// <summary>
        /// Inserts the added rows of a table that GetDataTable read.
        /// </summary>
        public bool InsertDataBatch(DataTable dt)
        {
            return UpdateBatch(dt) > 0;
        }

        /// <summary>
        /// Writes the added, changed and deleted rows of a table that GetDataTable read back to its
        /// table, by primary key; gives the rows written, or -1 where that failed.
        /// </summary>
        public int UpdateBatch(DataTable dt)
        {
            string[] columns = new string[dt.Columns.Count];
            for (int i = 0; i < columns.Length; i++)
                columns[i] = "`" + dt.Columns[i].ColumnName + "`";
            string select = string.Format("SELECT {0} FROM `{1}`", string.Join(",", columns), dt.TableName);
            try
            {
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                using (MySqlDataAdapter adapter = new MySqlDataAdapter(select, conn))
                using (MySqlCommandBuilder builder = new MySqlCommandBuilder(adapter) { ConflictOption = ConflictOption.OverwriteChanges })
                {
                    return adapter.Update(dt);
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex, select);
                return -1;
            }
        }

        private T Run<T>(string sql, bool isProcedure, MySqlParameter[] paras, Func<MySqlCommand, T> work)
        {
            try
            {
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                {
                    cmd.CommandType = isProcedure ? CommandType.StoredProcedure : CommandType.Text;
                    if (paras != null)
                        cmd.Parameters.AddRange(paras);
                    conn.Open();
                    try
                    {
                        return work(cmd);
                    }
                    finally
                    {
                        cmd.Parameters.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex, sql);
                throw;
            }
        }

        private void WriteLog(Exception ex, string sql)
        {
            Console.Error.WriteLine("{0} {1}: {2} [{3}]", DateTime.Now.ToString("s"), LogSource, ex.Message, sql);
        }
    }
}
