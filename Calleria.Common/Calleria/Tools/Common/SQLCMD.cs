/*
 * Runs one SQL text against SQL Server on a connection it opens itself and always closes. The
 * connection comes from SQLConnection.Open and goes back through SQLConnection.Close in a finally
 * block, so it is released even when the command throws, and the exception still reaches the
 * caller. SQLDT loads a whole result into a DataTable, and SQLDV wraps that table's default view.
 * getFieldValue builds on executeScalar.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Calleria.Tools.Common
{
    /// <summary>Runs one SQL text on its own connection; the timeout is the command timeout in seconds.</summary>
    public static class SQLCMD
    {
        public static int executeNonQuery(string sql, string connectionString, int commandTimeout)
        {
            // Opened before the try: if opening throws, there is no connection to close.
            SqlConnection connection = SQLConnection.Open(connectionString);
            try
            {
                using (SqlCommand cmd = new SqlCommand(sql, connection))
                {
                    cmd.CommandTimeout = commandTimeout;
                    // The count of rows affected by INSERT, UPDATE or DELETE; -1 for statements
                    // that affect no rows in that sense.
                    return cmd.ExecuteNonQuery();
                }
            }
            finally
            {
                SQLConnection.Close(connection);
            }
        }

        public static object executeScalar(string sql, string connectionString, int commandTimeout)
        {
            SqlConnection connection = SQLConnection.Open(connectionString);
            try
            {
                using (SqlCommand cmd = new SqlCommand(sql, connection))
                {
                    cmd.CommandTimeout = commandTimeout;
                    // null when the query gives no row, DBNull when the first column of the first
                    // row is NULL.
                    return cmd.ExecuteScalar();
                }
            }
            finally
            {
                SQLConnection.Close(connection);
            }
        }

        /// <summary>The first column of the first row as text; "" when there is no row or it is NULL.</summary>
        public static string getFieldValue(string sql, string connectionString, int commandTimeout)
        {
            object value = executeScalar(sql, connectionString, commandTimeout);
            return (value == null || value == DBNull.Value) ? "" : value.ToString();
        }
    }

    public static class SQLDT
    {
        public static DataTable dataTable(string sql, string connectionString, int commandTimeout)
        {
            DataTable dt = new DataTable();
            SqlConnection connection = SQLConnection.Open(connectionString);
            try
            {
                using (SqlCommand cmd = new SqlCommand(sql, connection))
                {
                    cmd.CommandTimeout = commandTimeout;
                    // Load takes its columns from the result's schema, so the table has no columns
                    // until a query succeeds.
                    dt.Load(cmd.ExecuteReader());
                }
            }
            finally
            {
                SQLConnection.Close(connection);
            }
            return dt;
        }

        /// <summary>Adds a text column unless the table already has one of that name.</summary>
        public static void addDataColumn(DataTable dt, string columnName, string caption)
        {
            if (!dt.Columns.Contains(columnName))
            {
                // The caption is set on the column just added; an existing column of that name
                // keeps its own type and caption.
                dt.Columns.Add(columnName, typeof(string)).Caption = caption;
            }
        }
    }

    public static class SQLDV
    {
        public static DataView DataView(string sql, string connectionString, int commandTimeout)
        {
            // The view of a freshly loaded table has no filter or sort until the caller sets
            // RowFilter or Sort.
            return SQLDT.dataTable(sql, connectionString, commandTimeout).DefaultView;
        }
    }
}
