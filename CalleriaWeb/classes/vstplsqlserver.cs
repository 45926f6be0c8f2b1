using System.Data.SqlClient;

/// <summary>
/// The site's database connection (calleriaConnectionString), handed to QueryExecuteObject.BeginCommit.
/// </summary>
public class vstplsqlserver
{
    public SqlConnection connection = new SqlConnection(QueryExecuteObject.ConnectionString);
}
