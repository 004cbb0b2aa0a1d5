extern alias patrol;
using System;
using Jet = patrol::System.Data.OleDb;
using Xunit;

namespace Patrol.Tests
{
    /// <summary>
    /// The Jet SQL that the stand-in carries over to SQLite.
    /// </summary>
    public class JetSqlTests
    {
        static Jet.OleDbConnection Connect()
        {
            var cn = new Jet.OleDbConnection("Provider=Microsoft.Jet.Oledb.4.0;Data Source=" + Ui.NewDatabase() + ";Jet OLEDB:Database Password=x");
            cn.Open();
            return cn;
        }

        [Fact]
        public void DateLiteralAndPlaceholdersInOrder()
        {
            var cn = Connect();
            var insert = new Jet.OleDbCommand("insert into tOperatorRz(s_user,s_data,s_mode,s_datetime) values(?,?,5,#2024-05-06 07:08:09#)", cn);
            insert.Parameters.AddWithValue("?", "admin");
            insert.Parameters.AddWithValue("?", "日志");
            insert.ExecuteNonQuery();
            var r = new Jet.OleDbCommand("select s_user,s_data,s_mode,s_datetime from tOperatorRz where s_datetime=#2024-05-06 07:08:09#", cn).ExecuteReader();
            Assert.True(r.Read());
            Assert.Equal("admin", r[0]);
            Assert.Equal("日志", r[1]);
            Assert.Equal(5, r[2]);
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), r[3]);
        }

        [Fact]
        public void CountIsInt32()
        {
            var cn = Connect();
            Assert.IsType<int>(new Jet.OleDbCommand("select count(*) from tButton", cn).ExecuteScalar());
            var table = new System.Data.DataTable();
            new Jet.OleDbDataAdapter("select count(*) from tButton", cn).Fill(table);
            Assert.Equal(typeof(int), table.Columns[0].DataType);
        }

        [Fact]
        public void ErrorsAreOleDbExceptions()
        {
            var cn = Connect();
            Assert.Throws<Jet.OleDbException>(() => new Jet.OleDbCommand("select * from tMissing", cn).ExecuteReader());
        }
    }
}
