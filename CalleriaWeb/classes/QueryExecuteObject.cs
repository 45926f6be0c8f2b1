using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

/// <summary>
/// Runs the pages' queries on the site's database (connection string calleriaConnectionString in
/// web.config, or the one passed in) and commits a batch of statements in one transaction.
/// </summary>
public static class QueryExecuteObject
{
    public static string ConnectionString
    {
        get { return ConfigurationManager.ConnectionStrings["calleriaConnectionString"].ConnectionString; }
    }

    public static DataTable dataTable(string query)
    {
        return dataTable(ConnectionString, query);
    }

    public static DataTable dataTable(string connectionString, string query)
    {
        using (SqlConnection con = new SqlConnection(connectionString))
        using (SqlDataAdapter da = new SqlDataAdapter(query, con))
        {
            DataTable dt = new DataTable();
            da.Fill(dt);
            return dt;
        }
    }

    public static object ExecuteScalar(string query)
    {
        return ExecuteScalar(ConnectionString, query);
    }

    public static object ExecuteScalar(string connectionString, string query)
    {
        using (SqlConnection con = new SqlConnection(connectionString))
        using (SqlCommand cmd = new SqlCommand(query, con))
        {
            con.Open();
            object value = cmd.ExecuteScalar();
            return value == DBNull.Value ? null : value;
        }
    }

    /// <summary>
    /// Runs the statements in order in one transaction on the given connection (a SqlConnection,
    /// see vstplsqlserver, or a connection string); any failure rolls all of them back and is
    /// thrown to the caller.
    /// </summary>
    public static void BeginCommit(List<string> queries, object connection)
    {
        SqlConnection con = connection as SqlConnection ?? new SqlConnection(connection as string ?? ConnectionString);
        bool opened = con.State != ConnectionState.Open;
        if (opened)
        {
            con.Open();
        }
        SqlTransaction tran = con.BeginTransaction();
        try
        {
            foreach (string query in queries)
            {
                using (SqlCommand cmd = new SqlCommand(query, con, tran))
                {
                    cmd.ExecuteNonQuery();
                }
            }
            tran.Commit();
        }
        catch
        {
            tran.Rollback();
            throw;
        }
        finally
        {
            if (opened)
            {
                con.Close();
            }
        }
    }
}
