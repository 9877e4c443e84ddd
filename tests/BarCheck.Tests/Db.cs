/*
 * Runs setup SQL for the tests on a new connection for each call and asserts that it reported no
 * error, and empties the three tables the tests fill.
 */
using NorleRio;
using Xunit;

namespace BarCheck.Tests
{
  /// <summary>
  /// Runs the statements that set up test rows, through the library itself.
  /// </summary>
  static class Db
  {
    public const string ConnStr = "Driver=PostgreSQL Unicode;Database=barcheck;UID=barcheck;PWD=barcheck";

    public static void Exec(string sql, params object[] nameValues)
    {
      SqlConn conn = new SqlConn();
      conn.ConnectionData = ConnStr;
      SqlStmt stmt = new SqlStmt(conn);
      // Values come as name, value pairs; a trailing name with no value is skipped.
      for (int i = 0; i + 1 < nameValues.Length; i += 2)
        stmt.Add(nameValues[i], nameValues[i + 1]);
      stmt.DoSQL(sql);
      string err = stmt.LastError;
      // Closed before asserting, so a failed statement still releases its connection.
      conn.Close();
      Assert.Equal(string.Empty, err);
    }

    public static void ClearTables()
    {
      Exec("delete from dsrange");
      Exec("delete from ratekey");
      Exec("delete from tickinv");
    }
  }
}
