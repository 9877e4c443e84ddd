/*
 * Drives the main window through its controls and key presses against a PostgreSQL database,
 * checking the status text it shows for each kind of barcode. The constructor empties the tables
 * and builds and shows a new ScanForm, and Dispose disposes it, so each test starts with no rows
 * and a fresh window. Check fills the barcode box, clicks the check button and reads the status
 * label, while Key feeds single characters to OnKeyPress. Dates that a code does not carry a year
 * for are built from CycleYear, so the assertions keep holding as the calendar moves.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using NorleRio;
using Xunit;

namespace BarCheck.Tests
{
  /// <summary>
  /// fMain as the program shows it; OnKeyPress stands in for the keyboard-wedge scanner.
  /// </summary>
  class ScanForm : fMain
  {
    public void Key(char c)
    {
      OnKeyPress(new KeyPressEventArgs(c));
    }

    /// <summary>
    /// Searches all nested controls and takes the first match; an unknown name gives an empty
    /// array, so indexing it throws IndexOutOfRangeException.
    /// </summary>
    public T Ctl<T>(string name) where T : Control
    {
      return (T)Controls.Find(name, true)[0];
    }

    public string Check(string code)
    {
      Ctl<TextBox>("ebxBarcode").Text = code;
      // PerformClick raises Click synchronously, so the label already holds the result when Status
      // reads it.
      Ctl<Button>("btnCheck").PerformClick();
      return Status;
    }

    public string Status
    {
      get { return Ctl<Label>("lblStatus").Text; }
    }

    public ListBox List
    {
      get { return Ctl<ListBox>("lbxBarcodes"); }
    }
  }

  public class FMainTests : IDisposable
  {
    private ScanForm form;

    public FMainTests()
    {
      Db.ClearTables();
      form = new ScanForm();
      // Shown so that buttons can be clicked and Visible reports what a user would see.
      form.Show();
    }

    public void Dispose()
    {
      form.Dispose();
    }

    // Year the 8-digit ticket codes count from.
    private static int CycleYear
    {
      // Rounds down to an even year: 2025 gives 2024, while 2026 stays 2026.
      get { return DateTime.Now.Year - DateTime.Now.Year % 2; }
    }

    [Fact]
    public void MainOpensTheWindowWithItsIcon()
    {
      Form shown = null;
      bool visible = false;
      System.Drawing.Icon icon = null;
      EventHandler idle = null;
      // Idle fires once Main's message loop runs with the window up; the handler unhooks itself so
      // it runs once, records the last opened form and closes it so that Run can return.
      idle = (sender, e) =>
      {
        Application.Idle -= idle;
        shown = Application.OpenForms[Application.OpenForms.Count - 1];
        visible = shown.Visible;
        icon = shown.Icon;
        shown.Close();
      };
      Application.Idle += idle;
      // Calls the entry point directly; it blocks in Application.Run until the idle handler closes
      // the window.
      typeof(fMain).Assembly.EntryPoint.Invoke(null, null);
      Assert.IsType<fMain>(shown);
      Assert.True(visible);
      Assert.NotNull(icon);
    }

    [Fact]
    public void TypedTicketShowsItsInventoryRow()
    {
      // Status 1 with out_date and takerid set makes the tickinv part report Used, the out date
      // and lane 3, while the header lines come from the code itself and so use CycleYear.
      Db.Exec("insert into tickinv (barcode, in_date, status, out_date, takerid, used_count) values (@b, @in, 1, @out, 3, 2)",
        "@b", "2005001234", "@in", new DateTime(2026, 5, 1, 8, 0, 0), "@out", new DateTime(2026, 5, 1, 9, 30, 0));
      string s = form.Check("2005001234");
      Assert.Equal("Ticket 2005001234\nIssued: " + new DateTime(CycleYear, 1, 1, 13, 53, 32) + "\n  Lane: 34" +
        "\n\nFound in TickInv\nStatus: Used\n    on: " + new DateTime(2026, 5, 1, 9, 30, 0) + "\n  Lane: 3\n Used Count: 2", s);
    }

    [Fact]
    public void ShortCodeListsCandidatesAndPickingOneChecksIt()
    {
      // Two ranges both hold the five-digit code, so the form lists both candidates instead of
      // choosing one.
      Db.Exec("insert into dsrange values ('0000010000', '0000019999', 12), ('0100010000', '0100019999', 13)");
      form.Check("12345");
      Assert.True(form.List.Visible);
      Assert.Equal(new object[] { "000012345", "100012345" }, new System.Collections.ArrayList(form.List.Items).ToArray());
      // Selecting an entry is expected to check that candidate at once and show it under the first
      // range's key.
      form.List.SelectedIndex = 0;
      Assert.StartsWith("Discount 1000012345\nFKey ID: 12", form.Status);
    }

    [Fact]
    public void ScannedCodeFillsTheBoxAndIsChecked()
    {
      // Start char, digits and end char arrive one by one as a scanner sends them; the end char
      // makes the form fill the box and run the check.
      form.Key(fMain.BARCODE_START_CH);
      foreach (char c in "2005001234")
        form.Key(c);
      form.Key(fMain.BARCODE_END_CH);
      Assert.Equal("2005001234", form.Ctl<TextBox>("ebxBarcode").Text);
      Assert.StartsWith("Ticket 2005001234", form.Status);
      // ClearTables left no tickinv row, so the lookup part reports not found.
      Assert.EndsWith("NOT Found in TickInv", form.Status);
    }

    [Fact]
    public void StalledScanIsDropped()
    {
      form.Key(fMain.BARCODE_START_CH);
      form.Key('2');
      // Pumping messages for half a second lets the form's timers run while the scan is open; the
      // form should drop it, so the later digits and end char produce nothing.
      DateTime until = DateTime.Now.AddMilliseconds(500);
      while (DateTime.Now < until)
        Application.DoEvents();
      foreach (char c in "005001234")
        form.Key(c);
      form.Key(fMain.BARCODE_END_CH);
      Assert.Equal(string.Empty, form.Ctl<TextBox>("ebxBarcode").Text);
      // The label keeps the text it has when no check has been done.
      Assert.Equal("Status:", form.Status);
    }

    [Fact]
    public void ConnectionSettingsComeFromTheRegistry()
    {
      // The form's connection string must equal the one the tests use.
      Assert.Equal("Driver=PostgreSQL Unicode;Database=barcheck;UID=barcheck;PWD=barcheck", form.GetConnParams());
      // The root asked for is read, not the machine hive; a missing value is an error, not null.
      string key = (string)typeof(fMain).GetField("REG_KEY", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
      // REG_KEY is private and read by reflection; the value is written under HKEY_CURRENT_USER
      // and the key tree removed in finally, so nothing is left even if the assertion fails.
      using (RegistryKey user = Registry.CurrentUser.CreateSubKey(key))
        user.SetValue("USER", "clerk");
      try
      {
        // Asking for User finds the value written as USER, because registry value names ignore
        // case.
        Assert.Equal("clerk", MyRegistry.GetRegistryValue(MyRegistry.RegistryRoot.HKEY_CURRENT_USER, key, "User", MyRegistry.SamDesiredFlag.KEY_WOW64_32KEY));
      }
      finally
      {
        Registry.CurrentUser.DeleteSubKeyTree(key);
      }
      Assert.ThrowsAny<Exception>(() => MyRegistry.GetRegistryValue(MyRegistry.RegistryRoot.HKEY_LOCAL_MACHINE, key, "Lane", MyRegistry.SamDesiredFlag.KEY_WOW64_32KEY));
    }

    // The lines ShowData gives before the tickinv part.
    private string Head(string code)
    {
      // Cuts at the first blank line, which separates the decoded lines from the tickinv lines; a
      // status without one makes IndexOf return -1 and Substring throw.
      string s = form.Check(code);
      return s.Substring(0, s.IndexOf("\n\n"));
    }

    [Fact]
    public void DecodeBarReadsEachKindOfCode()
    {
      // This range gives FKey 14 to 1000015000, while 1999999999 falls in no range and so its
      // lookup fails.
      Db.Exec("insert into dsrange values ('000014000', '000016000', 14)");
      int y = DateTime.Now.Year;
      Assert.Equal("Ticket 075746880005\nIssued: " + new DateTime(2024, 1, 1) + "\n  Lane: 5", Head("075746880005"));
      // A twelve-digit pass carries the last digit of the current year, so it is built each run:
      // in 2026 it is 912610000007, issued 99 days after January 1.
      string pass12 = "912" + (y % 10) + "100" + "000" + "07";
      Assert.Equal("Pass " + pass12 + "\nIssued: " + new DateTime(y, 1, 1).AddDays(99) + "\n  Lane: 7\nFKey ID: 12\n   Type: None", Head(pass12));
      // The ten-digit form has no year digit, so its date falls in CycleYear.
      Assert.Equal("Pass 9121000003\nIssued: " + new DateTime(CycleYear, 1, 1).AddDays(99) + "\n  Lane: 3\nFKey ID: 12\n   Type: None", Head("9121000003"));
      Assert.Equal("Discount 1000015000\nFKey ID: 14\n   Type: None", Head("1000015000"));
      Assert.Equal("Discount 1999999999\nFKey lookup Failed", Head("1999999999"));
      Assert.Equal("Exit Pass 2005001254\nIssued: " + new DateTime(CycleYear, 1, 1, 13, 53, 32) + "\n  Lane: 4", Head("2005001254"));
      // One digit more than the exit pass makes the code Unknown, with no further lines.
      Assert.Equal("Unknown 20050012345", Head("20050012345"));
    }

    [Fact]
    public void RateKeyLinesShowNameTypeAndValue()
    {
      Db.Exec("insert into ratekey values (12, 'Daily', 1, 5.5)");
      // A ratekey row for FKey 12 adds its name, a type word for key_type 1 and its value in the
      // current culture's number format.
      Assert.EndsWith("\nFKey ID: 12\n   Name: Daily\n   Type: Rate\n  Value: " + (5.5).ToString(), Head("9121000003"));
    }

    [Fact]
    public void UnusedRowGivesItsInDateWhenTheCodeHasNone()
    {
      // The code yields no date, so Issued comes from the row's in_date; status 0 reads NOT Used,
      // and with no out date there are no on or lane lines.
      Db.Exec("insert into tickinv (barcode, in_date, status, used_count) values ('20050012345', @in, 0, 0)", "@in", new DateTime(2026, 5, 1, 8, 0, 0));
      Assert.Equal("Unknown 20050012345\nIssued: " + new DateTime(2026, 5, 1, 8, 0, 0) + "\n\nFound in TickInv\nStatus: NOT Used\n Used Count: 0",
        form.Check("20050012345"));
    }

    [Fact]
    public void ShortCodeWithOneCandidateShowsTheBarcodeFound()
    {
      Db.Exec("insert into dsrange values ('0000010000', '0000019999', 12)");
      // Only one range holds 12345, so the form checks the single candidate itself and keeps the
      // list hidden; the row matches the full code it builds.
      Db.Exec("insert into tickinv (barcode, status, used_count) values ('10000012345', 0, 0)");
      Assert.StartsWith("Discount 10000012345\nFKey ID: 12\n   Type: None\n\nFound in TickInv", form.Check("12345"));
      Assert.False(form.List.Visible);
    }

    [Fact]
    public void CloseButtonEndsTheProgram()
    {
      bool timedOut = false;
      // A Windows Forms timer ticks on the UI thread; if the button has not ended Run within five
      // seconds, it closes the form and marks the test failed.
      Timer guard = new Timer();
      guard.Interval = 5000;
      guard.Tick += (sender, e) => { timedOut = true; form.Close(); };
      EventHandler idle = null;
      idle = (sender, e) =>
      {
        Application.Idle -= idle;
        guard.Start();
        form.Ctl<Button>("btnClose").PerformClick();
      };
      Application.Idle += idle;
      // Running the form's own loop makes Run return only once the form closes, which the close
      // button must cause.
      Application.Run(form);
      guard.Stop();
      Assert.False(timedOut);
      Assert.False(form.Visible);
    }
  }
}
