using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Calleria.Tests.Support;
using Xunit;

namespace Calleria.Tests.SqlServer
{
    // The SQL Server stand-in as Mono's System.Data.SqlClient sees it (issue 3).
    public class StandInTests
    {
        static SqlConnection Open(string database = "calleria", string workstationId = "CalleriaTests")
        {
            var con = new SqlConnection(SqlStandIn.ConnectionString(database, workstationId));
            con.Open();
            return con;
        }

        static string NewTable(SqlConnection con, string columns)
        {
            string name = "t_" + Guid.NewGuid().ToString("N").Substring(0, 10);
            new SqlCommand("create table " + name + " (" + columns + ")", con).ExecuteNonQuery();
            return name;
        }

        [Fact]
        public void ParameterisedInsertThenSelectKeepsTypes()
        {
            using (var con = Open())
            {
                string t = NewTable(con, "id int identity(1,1) primary key, name nvarchar(50), amount decimal(18,2), at datetime, ok bit");
                var ins = new SqlCommand("insert into " + t + " (name, amount, at, ok) values (@name, @amount, @at, @ok); select scope_identity()", con);
                ins.Parameters.AddWithValue("@name", "Asha");
                ins.Parameters.AddWithValue("@amount", 12.5m);
                ins.Parameters.AddWithValue("@at", new DateTime(2024, 3, 1, 10, 30, 0));
                ins.Parameters.AddWithValue("@ok", true);
                int id = Convert.ToInt32(ins.ExecuteScalar());

                var sel = new SqlCommand("select name, amount, at, ok from " + t + " with(nolock) where id=@id", con);
                sel.Parameters.AddWithValue("@id", id);
                using (var r = sel.ExecuteReader())
                {
                    Assert.True(r.Read());
                    Assert.Equal("Asha", r.GetString(0));
                    Assert.Equal(12.5m, r.GetDecimal(1));
                    Assert.Equal(new DateTime(2024, 3, 1, 10, 30, 0), r.GetDateTime(2));
                    Assert.True(r.GetBoolean(3));
                    Assert.False(r.Read());
                }
            }
        }

        [Fact]
        public void StoredProcedureReturnsOutputParameter()
        {
            using (var con = Open())
            {
                string p = "p_" + Guid.NewGuid().ToString("N").Substring(0, 10);
                new SqlCommand("create procedure " + p + " @a int, @b int output as begin set @b = @a * 2 end", con).ExecuteNonQuery();
                var cmd = new SqlCommand(p, con) { CommandType = CommandType.StoredProcedure };
                cmd.Parameters.AddWithValue("@a", 21);
                var output = cmd.Parameters.Add("@b", SqlDbType.Int);
                output.Direction = ParameterDirection.Output;
                cmd.ExecuteNonQuery();
                Assert.Equal(42, output.Value);
            }
        }

        [Fact]
        public void AdapterUpdateWritesEditedAndAddedRows()
        {
            using (var con = Open())
            {
                string t = NewTable(con, "id int identity(1,1) primary key, name varchar(50), qty int, rv timestamp");
                new SqlCommand("insert into " + t + " (name, qty) values ('a', 1)", con).ExecuteNonQuery();
                var da = new SqlDataAdapter("select * from " + t, con);
                new SqlCommandBuilder(da);
                var dt = new DataTable();
                da.Fill(dt);
                dt.Rows[0]["qty"] = 5;
                dt.Rows.Add(null, "b", 7);
                Assert.Equal(2, da.Update(dt));

                var back = new DataTable();
                new SqlDataAdapter("select name, qty from " + t + " order by id", con).Fill(back);
                Assert.Equal(new[] { "a:5", "b:7" }, back.Rows.Cast<DataRow>().Select(r => r["name"] + ":" + r["qty"]).ToArray());
            }
        }

        [Fact]
        public void SpWho2ListsTheSessionWithItsWorkstationId()
        {
            using (var con = Open("calleria", "WhoTestStation"))
            using (var master = Open("master"))
            {
                var cmd = new SqlCommand("sp_who2", master) { CommandType = CommandType.StoredProcedure };
                var dt = new DataTable();
                new SqlDataAdapter(cmd).Fill(dt);
                var mine = dt.Select("hostname='WhoTestStation'");
                Assert.Single(mine);
                Assert.Equal("calleria", mine[0]["dbname"]);
            }
        }

        [Fact]
        public void BackupThenRestoreBringsBackTheRows()
        {
            string db = "bk_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string file = Path.Combine(SqlStandIn.DataFolder, db + ".bak");
            using (var master = Open("master"))
                new SqlCommand("create database " + db, master).ExecuteNonQuery();
            using (var con = Open(db))
            {
                new SqlCommand("create table item (id int primary key, name varchar(20)); insert into item values (1, 'kept'), (2, 'kept')", con).ExecuteNonQuery();
                new SqlCommand("backup database [" + db + "] to disk = N'" + file + "' with init", con).ExecuteNonQuery();
                new SqlCommand("delete from item", con).ExecuteNonQuery();
            }
            SqlConnection.ClearAllPools();
            using (var master = Open("master"))
                new SqlCommand("restore database [" + db + "] from disk = N'" + file + "' with replace", master).ExecuteNonQuery();
            using (var con = Open(db))
                Assert.Equal(2, (int)new SqlCommand("select count(*) from item where name = 'kept'", con).ExecuteScalar());
        }
    }
}
