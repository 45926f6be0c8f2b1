/*
 * Wraps ADO.NET access for the entry screens. Each public call opens its own connection from
 * GlobalVariables.ConnectionString and releases it before returning. The one exception is
 * ExecuteNonQueryProcedure, which can run on a caller's transaction. Command builds every
 * SqlCommand. Fill backs the query and procedure calls that return rows, and ExecuteQuery and
 * ExecuteProcedure take only the first result table. Text queries take no parameters, so any
 * values are already inside the text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace GarreDor.Common
{
    /// <summary>
    /// Runs the queries and stored procedures of the entry screens on the database that
    /// GlobalVariables.ConnectionString names.
    /// </summary>
    public class DatabaseUtil
    {
        /// <summary>
        /// The caller owns the returned command and disposes it. parameters may be null for a
        /// command with none.
        /// </summary>
        private SqlCommand Command(SqlConnection con, string text, CommandType type, List<KeyValuePair> parameters)
        {
            SqlCommand cmd = new SqlCommand(text, con);
            cmd.CommandType = type;
            if (parameters != null)
            {
                foreach (KeyValuePair p in parameters)
                {
                    // AddWithValue with a null value leaves the parameter unsent, and the server
                    // then reports it as missing. DBNull sends SQL NULL instead.
                    cmd.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
                }
            }
            return cmd;
        }

        /// <summary>
        /// The adapter opens and closes the connection. Each result set of a batch or procedure
        /// becomes one table of the DataSet, in order.
        /// </summary>
        private DataSet Fill(string text, CommandType type, List<KeyValuePair> parameters)
        {
            using (SqlConnection con = new SqlConnection(GlobalVariables.ConnectionString))
            using (SqlCommand cmd = Command(con, text, type, parameters))
            {
                DataSet ds = new DataSet();
                new SqlDataAdapter(cmd).Fill(ds);
                return ds;
            }
        }

        /// <summary>The first column of the first row, or defaultValue when there is no row or it is null.</summary>
        public object GetValue(string query, object defaultValue, bool writeLog = true)
        {
            // ExecuteScalar reads only the first column of the first row and ignores the rest.
            using (SqlConnection con = new SqlConnection(GlobalVariables.ConnectionString))
            using (SqlCommand cmd = Command(con, query, CommandType.Text, null))
            {
                con.Open();
                object value = cmd.ExecuteScalar();
                return (value == null || value == DBNull.Value) ? defaultValue : value;
            }
        }

        /// <summary>
        /// With no row or a NULL value this overload returns "" rather than null.
        /// </summary>
        public object GetValue(string query)
        {
            return GetValue(query, "", true);
        }

        public object GetValue(string query, object defaultValue)
        {
            return GetValue(query, defaultValue, true);
        }

        public DataTable ExecuteQuery(string query, bool writeLog = true)
        {
            DataSet ds = Fill(query, CommandType.Text, null);
            // A statement that returns no result set leaves the DataSet with no tables, so an
            // empty table is returned and callers need no null check.
            return ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
        }

        public int ExecuteStatement(string statement)
        {
            using (SqlConnection con = new SqlConnection(GlobalVariables.ConnectionString))
            using (SqlCommand cmd = Command(con, statement, CommandType.Text, null))
            {
                con.Open();
                // Returns the rows affected, or -1 for statements such as DDL that report none.
                return cmd.ExecuteNonQuery();
            }
        }

        public DataSet ExecuteDataSetProcedure(string procedure, List<KeyValuePair> parameters, bool writeLog = true)
        {
            return Fill(procedure, CommandType.StoredProcedure, parameters);
        }

        public DataTable ExecuteProcedure(string procedure, List<KeyValuePair> parameters)
        {
            DataSet ds = Fill(procedure, CommandType.StoredProcedure, parameters);
            return ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
        }

        /// <summary>Runs a procedure and returns the value of its output parameter outputName.</summary>
        public object ExecuteNonQueryProcedure(string procedure, List<KeyValuePair> parameters, SqlTransaction transaction, string outputName)
        {
            // With a transaction, the command must run on that transaction's connection. Otherwise
            // this method owns a new connection.
            SqlConnection con = transaction != null ? transaction.Connection : new SqlConnection(GlobalVariables.ConnectionString);
            try
            {
                using (SqlCommand cmd = Command(con, procedure, CommandType.StoredProcedure, parameters))
                {
                    cmd.Transaction = transaction;
                    SqlParameter output = null;
                    if (!string.IsNullOrEmpty(outputName))
                    {
                        // An entry the caller already passed under the same name is reused. Its
                        // Value then goes in as input and is read back afterwards. Otherwise a new
                        // parameter is added with no input value.
                        output = cmd.Parameters.Contains(outputName) ? cmd.Parameters[outputName] : cmd.Parameters.Add(outputName, SqlDbType.Decimal);
                        output.Direction = ParameterDirection.InputOutput;
                        output.Precision = 18;
                        output.Scale = 4;
                    }
                    // A transaction's connection is already open. Only the newly created
                    // connection needs opening.
                    if (con.State != ConnectionState.Open)
                    {
                        con.Open();
                    }
                    cmd.ExecuteNonQuery();
                    // The output value is only filled after execution. It is DBNull if the
                    // procedure never set it.
                    return output == null ? null : output.Value;
                }
            }
            finally
            {
                // Only the connection created here is disposed. The transaction's connection stays
                // open for the caller's commit or rollback.
                if (transaction == null)
                {
                    con.Dispose();
                }
            }
        }
    }
}
