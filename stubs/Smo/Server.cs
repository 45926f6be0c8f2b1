// Stand-in for SMO's Server, Database and the database collection: the server's version and its
// databases read through the connection. Only the members the project calls.
using System;
using Microsoft.SqlServer.Management.Common;

namespace Microsoft.SqlServer.Management.Smo
{
    public class Server
    {
        public Server(ServerConnection serverConnection)
        {
            ConnectionContext = serverConnection;
            Databases = new DatabaseCollection(this);
        }

        public ServerConnection ConnectionContext { get; private set; }

        public DatabaseCollection Databases { get; private set; }

        public Version Version
        {
            get { return new Version(ConnectionContext.SqlConnectionObject.ServerVersion); }
        }
    }

    public class Database
    {
        public string Name { get; internal set; }
    }

    public class DatabaseCollection
    {
        private readonly Server server;

        internal DatabaseCollection(Server server)
        {
            this.server = server;
        }

        /// <summary>Null when the server has no database of that name, as in SMO.</summary>
        public Database this[string name]
        {
            get
            {
                object found = server.ConnectionContext.ExecuteScalar("select name from sys.databases where name=N'" + name.Replace("'", "''") + "'");
                return (found == null || found == DBNull.Value) ? null : new Database { Name = found.ToString() };
            }
        }
    }
}
