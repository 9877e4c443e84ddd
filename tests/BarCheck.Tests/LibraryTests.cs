/*
 * Exercises the NorleRio helper library directly: encryption and key encoding, day-named log
 * files, CSV export, date code conversions, row access, value conversions and file and folder
 * helpers. Each test instance makes its own uniquely named folder under the temp path and deletes
 * it with its contents afterwards, so tests that write files never see one another's output. Win
 * gives a file name in that folder in the backslash form the library's paths use, while the
 * assertions read files back through the platform's own path form. Only
 * RowsReadThroughDataRowExtAndMyDataRow uses the database.
 */
using System;
using System.Data;
using System.IO;
using NorleRio;
using Xunit;

namespace BarCheck.Tests
{
  public class LibraryTests : IDisposable
  {
    /// <summary>
    /// A GUID in N form is 32 hex digits with no dashes, which gives each instance a fresh folder
    /// name.
    /// </summary>
    private string dir = Path.Combine(Path.GetTempPath(), "norlerio-" + Guid.NewGuid().ToString("N"));

    public LibraryTests()
    {
      Directory.CreateDirectory(dir);
    }

    public void Dispose()
    {
      Directory.Delete(dir, true);
    }

    // The library builds its paths with backslashes, as on Windows; MONO_IOMAP maps them.
    private string Win(string name)
    {
      return dir.Replace('/', '\\') + "\\" + name;
    }

    [Fact]
    public void EncoderRoundTripsAndRefusesAWrongPassword()
    {
      string secret = myEncoder.Encrypt("barcheck");
      Assert.NotEqual("barcheck", secret);
      Assert.Equal("barcheck", myEncoder.Decrypt(secret));
      string own = myEncoder.Encrypt("ticket 42", "own pass");
      Assert.Equal("ticket 42", myEncoder.Decrypt(own, "own pass"));
      // A wrong password hands back the input unchanged instead of throwing.
      Assert.Equal(own, myEncoder.Decrypt(own, "other pass"));
      // A null password yields an empty string.
      Assert.Equal(string.Empty, myEncoder.Encrypt("ticket 42", null));
    }

    [Fact]
    public void GenKeyRoundTrips()
    {
      string tag = GenKey.EncodeItEx("Lane 7 aa");
      Assert.NotEqual("Lane 7 aa", tag);
      // The two equal characters at input positions 7 and 8 must not come out equal at those
      // positions of the tag.
      Assert.NotEqual(tag[7], tag[8]);
      Assert.Equal("Lane 7 aa", GenKey.DecodeItEx(tag));
    }

    private static string DayOfWeekName(string name)
    {
      // DayOfWeek counts Sunday as 0, so suffixes run from 1 on Sunday to 7 on Saturday: test on a
      // Monday gives test2.log.
      return name + ((int)DateTime.Now.DayOfWeek + 1) + ".log";
    }

    [Fact]
    public void MessLogWritesTimestampedLinesToTheDayFile()
    {
      MessLog log = new MessLog(Win("test.log"), true);
      log.Add("first");
      log.Flush("second {0}", 2);
      // Flush formats its arguments like string.Format and writes that line after the buffered
      // one, giving two lines.
      string[] lines = File.ReadAllLines(Path.Combine(dir, DayOfWeekName("test")));
      Assert.Equal(2, lines.Length);
      // Each line starts with the time to milliseconds and a two-digit-year date before the dash.
      Assert.Matches(@"^\d\d:\d\d:\d\d\.\d{3} \d\d/\d\d/\d\d - first$", lines[0]);
      Assert.EndsWith(" - second 2", lines[1]);
    }

    [Fact]
    public void MessLogFlushesAtMaxItemsAndNamesItsFileByDay()
    {
      MessLog log = new MessLog(Win("full.log"), true);
      // With maxItems at 2 the first Add only buffers, and the second fills the buffer, which
      // writes both lines.
      log.maxItems = 2;
      log.Add("one");
      Assert.False(File.Exists(Path.Combine(dir, DayOfWeekName("full"))));
      log.Add("two");
      Assert.Equal(2, File.ReadAllLines(Path.Combine(dir, DayOfWeekName("full"))).Length);
      // Assert.Empty enumerates the log itself, so its buffered lines are its items and the write
      // left none.
      Assert.Empty(log);
      // This constructor form names the file by day of the month, so month15.log on the 15th.
      Assert.EndsWith("\\month" + DateTime.Now.Day + ".log", new MessLog(Win("month.log"), true, true, true, true).GetDtFileName());
    }

    [Fact]
    public void ExportCSVWritesHeaderAndRows()
    {
      DataTable t = new DataTable();
      t.Columns.Add("barcode");
      t.Columns.Add("status", typeof(int));
      t.Rows.Add("2005001234", 1);
      t.Rows.Add("9121000003", 0);
      t.Rows.Add("lane 3, \"west\"\nexit", 2);
      string name = Export.ExportCSV(t, dir.Replace('/', '\\'));
      Assert.EndsWith(".csv", name);
      // Fields holding a comma, quote or line break are quoted, with inner quotes doubled; CRLF is
      // folded so the check holds for either line ending.
      Assert.Equal("barcode,status\n2005001234,1\n9121000003,0\n\"lane 3, \"\"west\"\"\nexit\",2\n",
        File.ReadAllText(Path.Combine(dir, name)).Replace("\r\n", "\n"));
      // A folder that does not exist gives an empty name instead of an exception.
      Assert.Equal(string.Empty, Export.ExportCSV(t, Win("missing")));
    }

    [Fact]
    public void JulianCodesRoundTripAndSetLenPads()
    {
      DateTime now = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 10, 20, 30);
      Assert.Equal(now, libFuncs.JulianToDate(libFuncs.DateToJulian(now)));
      // SetLen pads on the left with the given char up to the asked length.
      Assert.Equal("0012345", "12345".SetLen(7, '0'));
    }

    [Fact]
    public void JulianFormsEachWay()
    {
      // The same even year as the form tests use: 2027 gives 2026.
      int even = DateTime.Now.Year - DateTime.Now.Year % 2;
      Assert.Equal(20000010, libFuncs.DateToJulian(new DateTime(even, 1, 1, 0, 0, 10)));
      Assert.Equal(new DateTime(even, 1, 1, 0, 0, 10), libFuncs.JulianToDate(20000010));
      // The o forms are pinned against fixed dates in 2000.
      Assert.Equal(86400, libFuncs.oDateToJulian(new DateTime(2000, 1, 1)));
      Assert.Equal(new DateTime(2000, 1, 1), libFuncs.oJulianToDate(86400));
      // The s and ss forms vary with the year, so fixed dates pin their values and last year's
      // date checks the round trip; the same day in 2024 and 2025 gives different ss values.
      Assert.Equal(4036, libFuncs.sDateToJulian(new DateTime(2024, 2, 5)));
      DateTime lastYear = new DateTime(DateTime.Now.Year - 1, 2, 5);
      Assert.Equal(lastYear, libFuncs.sJulianToDate(libFuncs.sDateToJulian(lastYear)));
      Assert.Equal(436, libFuncs.ssDateToJulian(new DateTime(2025, 2, 5)));
      Assert.Equal(36, libFuncs.ssDateToJulian(new DateTime(2024, 2, 5)));
      Assert.Equal(lastYear, libFuncs.ssJulianToDate(libFuncs.ssDateToJulian(lastYear)));
      // A longer string is cut from the left, keeping its last characters.
      Assert.Equal("345", "12345".SetLen(3, '0'));
    }

    [Fact]
    public void RowsReadThroughDataRowExtAndMyDataRow()
    {
      // The constructor does not touch the database, so this test empties the tables itself.
      Db.ClearTables();
      Db.Exec("insert into ratekey values (7, 'Weekly', 2, 12.25)");
      SqlConn conn = new SqlConn();
      conn.ConnectionData = Db.ConnStr;
      // DoSQLdt returns the result as a DataTable, which stays readable after the connection
      // closes.
      DataTable t = new SqlStmt(conn).DoSQLdt("select * from ratekey");
      conn.Close();
      DataRow row = t.Rows[0];
      Assert.Equal("Weekly", row.fetch("name"));
      Assert.Equal(7, row.ifetch("shortcut_key"));
      Assert.Equal(12.25, row.dfetch("key_value"));
      // An absent column gives an empty string instead of throwing.
      Assert.Equal(string.Empty, row.fetch("no_column"));
      myDataRow my = new myDataRow(row);
      Assert.Equal(2, my.ifetch("key_type"));
      // drFieldToColumn finds the column whatever the case of the name passed in.
      Assert.Equal("Weekly", my.fetch(my.drFieldToColumn("NAME")));
      DataTable other = new DataTable();
      other.Columns.Add("name");
      other.Columns.Add("barcode");
      // Assigning DataRow points the wrapper at a row of another table, and later lookups use that
      // row.
      my.DataRow = other.Rows.Add("Lane 3", "2005001234");
      Assert.Equal("Lane 3", my.fetch(my.drFieldToColumn("name")));
    }

    [Fact]
    public void ConversionsGiveDefaultsForNullDBNullAndBadStrings()
    {
      // Null and DBNull give the default, and so does a string that does not parse as the target
      // type, such as 12.5 for an int.
      Assert.Equal(0, myConvert.ToInt(null));
      Assert.Equal(5, myConvert.ToInt(DBNull.Value, 5));
      Assert.Equal(-1, myConvert.ToInt("12.5", -1));
      Assert.Equal(0L, myConvert.ToInt64("x"));
      Assert.Equal(1.5, myConvert.ToDouble("bad", 1.5));
      Assert.True(myConvert.ToBoolean("1"));
      // Only 1 counts as true here, not yes.
      Assert.False(myConvert.ToBoolean("yes"));
      Assert.Equal(DateTime.MinValue, myConvert.ToDateTime("not a date"));
      Assert.Equal("none", myConvert.ToString(DBNull.Value, "none"));
      // A double beyond int range is clamped to int.MaxValue instead of overflowing.
      Assert.Equal(int.MaxValue, myConvert.ToInt32(1e12));
    }

    [Fact]
    public void HexConvertsBothWays()
    {
      // Two uppercase hex digits per character, so A and B become 41 and 42.
      Assert.Equal("4142", myConvert.StringToHex("AB"));
      Assert.Equal("AB", myConvert.HexToString("4142"));
      Assert.Equal("00FF10", myConvert.ByteArrayToString(new byte[] { 0, 255, 16 }));
      // Lowercase hex digits are read as well.
      Assert.Equal(new byte[] { 0, 255, 16 }, myConvert.StringToByteArray("00ff10"));
    }

    [Fact]
    public void FilesAndFoldersAreHandled()
    {
      string sub = Win("sub");
      Assert.NotNull(myDirectory.Create(sub));
      Assert.True(myDirectory.Exists(sub));
      myFile.WriteAllText(sub + "\\a.txt", "data", System.Text.Encoding.ASCII);
      Assert.True(myFile.Copy(sub + "\\a.txt", sub + "\\b.txt"));
      Assert.Equal(2, myDirectory.GetFiles(sub, "*.txt").Length);
      myFile.Move(sub + "\\b.txt", sub + "\\c.txt");
      Assert.True(myFile.Exists(sub + "\\c.txt"));
      myFile.Delete(sub + "\\a.txt");
      myFile.Delete(sub + "\\c.txt");
      // GetFiles with no pattern lists every file, so an empty result shows that both deletes went
      // through.
      Assert.Empty(myDirectory.GetFiles(sub));
      myDirectory.Delete(sub);
      Assert.False(myDirectory.Exists(sub));
    }

    [Fact]
    public void MoveWithMkUniqueKeepsTheExistingFile()
    {
      File.WriteAllText(Path.Combine(dir, "a.txt"), "old");
      File.WriteAllText(Path.Combine(dir, "b.txt"), "new");
      // With the third argument true, a move onto an existing name keeps the old file, inserts _1
      // before the extension of the new name and returns that name.
      string moved = myFile.Move(Win("b.txt"), Win("a.txt"), true);
      Assert.EndsWith("a_1.txt", moved);
      Assert.Equal("old", File.ReadAllText(Path.Combine(dir, "a.txt")));
      Assert.Equal("new", File.ReadAllText(Path.Combine(dir, "a_1.txt")));
    }
  }
}
