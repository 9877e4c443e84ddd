/*
 * Checks SqlConn and SqlStmt against the test database: parameter binding, typed fetching, errors,
 * row counts, transactions and connections set up from configuration. The constructor resets the
 * tables to two ratekey rows and gives each test one connection with one statement on it, and
 * Dispose closes that connection. Tests that reconnect, clear ConnectionData or open transactions
 * do so on this shared connection, so later calls on stmt see that state.
 */
using System;
using NorleRio;
using Xunit;

namespace BarCheck.Tests
{
  public class SqlTests : IDisposable
  {
    private SqlConn conn = new SqlConn();
    private SqlStmt stmt;

    public SqlTests()
    {
      Db.ClearTables();
      Db.Exec("insert into ratekey values (7, 'Weekly', 2, 12.25), (8, 'Monthly', 7, 40)");
      conn.ConnectionData = Db.ConnStr;
      stmt = new SqlStmt(conn);
    }

    public void Dispose()
    {
      conn.Close();
    }

    [Fact]
    public void StatementRunsWithParametersAndFetchesTypedValues()
    {
      string timed = null;
      // The handler records the call that went over time and its command text, in which each @
      // name has become a ? placeholder.
      SqlStmt.TimeOverEventHandler handler = (sender, secs, func, cmd) => timed = func + ": " + cmd;
      // TimeOverEvent is static, so the handler is removed in finally to keep it from firing
      // during other tests.
      SqlStmt.TimeOverEvent += handler;
      try
      {
        stmt.Add("@key", 7);
        Assert.True(stmt.DoSQL("select * from ratekey where shortcut_key=@key"));
        Assert.Equal("Weekly", stmt.fetch("name"));
        Assert.Equal(2, stmt.ifetch("key_type"));
        Assert.Equal(12.25, stmt.dfetch("key_value"));
        // With one matching row dbSkip finds no next row and returns false, and this call is
        // expected to raise the time-over event.
        Assert.False(stmt.dbSkip());
        Assert.Equal("dbSkip: select * from ratekey where shortcut_key=?", timed);
      }
      finally
      {
        SqlStmt.TimeOverEvent -= handler;
      }
    }

    [Fact]
    public void ParameterUsedTwiceIsBoundTwice()
    {
      stmt.Add("@Key", 7);
      // The same name appears twice and both places must get 7, matching Weekly by key and Monthly
      // by key_type.
      Assert.True(stmt.DoSQL("select * from ratekey where shortcut_key=@Key or key_type=@Key order by shortcut_key"));
      Assert.Equal("Weekly", stmt.fetch("name"));
      // dbSkip returns true while another row remains.
      Assert.True(stmt.dbSkip());
      Assert.Equal("Monthly", stmt.fetch("name"));
    }

    [Fact]
    public void FailedStatementKeepsItsErrorAndUpdateCountsRows()
    {
      Assert.False(stmt.DoSQL("select * from no_such_table"));
      // The error text names the missing table.
      Assert.Contains("no_such_table", stmt.LastError);
      stmt.Add("@value", 1.5);
      Assert.True(stmt.DoSQL("update ratekey set key_value=@value"));
      Assert.Equal(string.Empty, stmt.LastError);
      // The update has no where clause, so both ratekey rows count.
      Assert.Equal(2, stmt.RowsAffected);
      // With no connection data no connection can be made: the update fails, and its parameter
      // is not left behind for the next one.
      conn.Close();
      conn.ConnectionData = null;
      stmt.Add("@value", 2.5);
      Assert.False(stmt.DoSQL("update ratekey set key_value=@value"));
      // A failed statement reports no rows affected.
      Assert.Equal(0, stmt.RowsAffected);
      conn.ConnectionData = Db.ConnStr;
      stmt.Add("@value", 2.5);
      Assert.True(stmt.DoSQL("update ratekey set key_value=@value"));
    }

    private int Count(string sql)
    {
      return stmt.DoSQLdt(sql).Rows.Count;
    }

    [Fact]
    public void TransactionCommitsItsRows()
    {
      // The connection is opened before the transaction starts, and stmt runs on it, so the insert
      // falls inside the transaction.
      Assert.True(conn.dbConnect());
      conn.StartTransaction();
      Assert.True(conn.InTransaction());
      stmt.DoSQL("insert into ratekey values (9, 'Yearly', 1, 100)");
      Assert.True(conn.EndTransaction());
      Assert.False(conn.InTransaction());
      SqlConn other = new SqlConn();
      other.ConnectionData = Db.ConnStr;
      // The row is looked for over a separate connection, which sees only committed data.
      Assert.True(new SqlStmt(other).DoSQL("select * from ratekey where shortcut_key=9"));
      other.Close();
      // A commit that fails is reported, not taken as done.
      conn.StartTransaction();
      // A deferred unique constraint is checked only at commit, so both inserts succeed and the
      // duplicate makes the commit itself fail.
      stmt.DoSQL("create temp table seen (code int unique deferrable initially deferred)");
      stmt.DoSQL("insert into seen values (1), (1)");
      Assert.False(conn.EndTransaction());
      Assert.Contains("seen", conn.LastError);
      // A failed commit still leaves the connection out of the transaction.
      Assert.False(conn.InTransaction());
    }

    [Fact]
    public void RollbackLeavesNoRow()
    {
      Assert.True(conn.dbConnect());
      conn.StartTransaction();
      stmt.DoSQL("insert into ratekey values (9, 'Yearly', 1, 100)");
      // Inside the transaction the same connection sees its own uncommitted row.
      Assert.Equal(1, Count("select * from ratekey where shortcut_key=9"));
      conn.RollbackTransaction();
      Assert.Equal(0, Count("select * from ratekey where shortcut_key=9"));
    }

    [Fact]
    public void ConnectionComesFromConfiguration()
    {
      // The test's config names the database only; NorleRio.dll.config adds the user and the
      // encrypted password.
      SqlConn cfg = new SqlConn("barcheckConnection");
      // LastError is the assertion message, so a failed connect shows why.
      Assert.True(cfg.dbConnect(), cfg.LastError);
      Assert.Equal("Driver=PostgreSQL Unicode;Database=barcheck;UID=barcheck;PWD=barcheck", cfg.ConnectionData);
      // getConnKey reads one key of the connection string, here asked for in lowercase.
      Assert.Equal("barcheck", cfg.getConnKey("uid"));
      cfg.Close();
      // buildExpressConn puts the database name into a fixed local SQL Server Express connection
      // string that uses Windows authentication.
      Assert.Equal(@"Data Source=.\SqlExpress;MultipleActiveResultSets=True;Persist Security Info=True;Initial Catalog=Shop;Trusted_connection=True",
        SqlConn.buildExpressConn("Shop"));
    }

    [Fact]
    public void ConnectionEntryIsFoundByPartOfItsName()
    {
      // checkConn is only part of a configured entry's name, yet the connection is still made.
      SqlConn cfg = new SqlConn("checkConn");
      Assert.True(cfg.dbConnect(), cfg.LastError);
      cfg.Close();
    }
  }
}
