/*
 * Looks up a barcode and shows what the database holds for it. The code can be typed in, picked
 * from a list, or read from a scanner as keystrokes framed by start and end characters.
 * CheckBarcode builds a connection string from registry values and connects. It expands short
 * codes through convertBC and tickinv lookups, then either fills lbxBarcodes with candidates or
 * calls ShowData. ShowData classifies the code with DecodeBar and reports its tickinv row. The
 * static BarIn and BarC fields are shared between the KeyPress handler and the HDWTimeOut timer,
 * which together assemble a scanned code.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using NorleRio;

namespace BarCheck
{
  public partial class fMain : Form
  {
    /// <summary>
    /// Keystrokes between these two characters are collected into BarC instead of reaching the
    /// focused control, and the end character triggers a lookup.
    /// </summary>
    public const char BARCODE_START_CH = '\u0002';
    public const char BARCODE_END_CH = '\u0003';

    /// <summary>
    /// True only while a scan frame is open; it is static, so it is shared by every instance of the
    /// form.
    /// </summary>
    private static bool BarIn = false;
    private static String BarC = "";
    public static MessLog mess = null;

    public fMain()
    {
      InitializeComponent();
    }

    private void btnCheck_Click(object sender, EventArgs e)
    {
      CheckBarcode(ebxBarcode.Text);
    }

    private void lbxBarcodes_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (lbxBarcodes.SelectedItem != null)
      {
        string bc = (string)lbxBarcodes.SelectedItem;
        // A list item starting with "0" becomes "1" plus its last nine characters, so "012345678"
        // becomes "1012345678", the same form CheckBarcode gives nine-character codes.
        if (bc.StartsWith("0"))
          bc = "1" + bc.Substring(bc.Length - 9);
        CheckBarcode(bc);
      }
    }

    /// <summary>
    /// KeyPreview is on, so this runs before the text box sees the key. Each consumed character is
    /// replaced by '\0' so it is not typed into the focused control.
    /// </summary>
    private void fMain_KeyPress(object sender, KeyPressEventArgs e)
    {
      if (BarIn)
      {
        // The timer is stopped on every framed character and restarted only if the frame
        // continues, so a gap longer than the interval abandons the scan.
        HDWTimeOut.Enabled = false;
        if (e.KeyChar == BARCODE_END_CH)
        {
          BarIn = false;
          ebxBarcode.Text = BarC;
          // BarIn is cleared before the lookup, so keys pressed while CheckBarcode runs are not
          // appended to the finished code.
          CheckBarcode(BarC);
        }
        else
        {
          BarC += e.KeyChar;
          HDWTimeOut.Enabled = true;
        }
        // Zeroing here also stops the start check below from firing, so a start character inside
        // an open frame is appended rather than restarting the frame.
        e.KeyChar = '\0';
      }
      if (e.KeyChar == BARCODE_START_CH)
      {
        BarC = "";
        BarIn = true;
        // Consecutive scanner characters must arrive within 100 ms of each other.
        HDWTimeOut.Interval = 100;
        HDWTimeOut.Enabled = true;
        e.KeyChar = '\0';
      }
    }

    /// <summary>
    /// Drops a partial scan. BarC keeps its text until the next start character resets it.
    /// </summary>
    private void HDWTimeOut_Tick(object sender, EventArgs e)
    {
      HDWTimeOut.Enabled = false;
      if (BarIn)
        BarIn = false;
    }

    //  Custom TAG Decode
    const string asciimap3 = "#<=XEK9:RY;3VO?5MQ67@AUC01H4>B2DW8FGJT~ISNZPL x+e{kr\\yv^o*mq-/a!u\"c(h&b`dw_f}g$jt|isn)zpl.";

    /// <summary>
    /// Reverses GenKey.EncodeItEx by moving each character's index in asciimap3 back by its 1-based
    /// position and wrapping at the map length. A character at index 0 in position 1 goes to -2,
    /// which wraps to length - 2. A character absent from the map gives IndexOf -1, which also
    /// wraps, so no error is raised.
    /// </summary>
    private string DecodeItEx(string s)
    {
      int i, j, k;
      char c;
      string val = string.Empty;

      k = asciimap3.Length;
      for (j = 0; j < s.Length; j++)
      {
        c = s[j];
        i = asciimap3.IndexOf(c) - (j + 1);
        while (i < 0)
          i += k;
        val += asciimap3[i];
      }
      return val;
    }

    const String REG_KEY = @"SOFTWARE\Modern Access Systems\Ease\";

    /// <summary>
    /// Joins four values from the registry's 32-bit view into a Driver/Database/UID/PWD string;
    /// only the password value passes through DecodeItEx.
    /// </summary>
    public string GetConnParams()
    {
      string ret = "Driver=" + MyRegistry.GetRegistryValue(MyRegistry.RegistryRoot.HKEY_LOCAL_MACHINE, REG_KEY, "ODBCDriver", MyRegistry.SamDesiredFlag.KEY_WOW64_32KEY);
      ret += ";Database=" + MyRegistry.GetRegistryValue(MyRegistry.RegistryRoot.HKEY_LOCAL_MACHINE, REG_KEY, "Database", MyRegistry.SamDesiredFlag.KEY_WOW64_32KEY);
      ret += ";UID=" + MyRegistry.GetRegistryValue(MyRegistry.RegistryRoot.HKEY_LOCAL_MACHINE, REG_KEY, "User", MyRegistry.SamDesiredFlag.KEY_WOW64_32KEY);
      ret += ";PWD=" + DecodeItEx(MyRegistry.GetRegistryValue(MyRegistry.RegistryRoot.HKEY_LOCAL_MACHINE, REG_KEY, "Pass", MyRegistry.SamDesiredFlag.KEY_WOW64_32KEY));
      return ret;
    }

    /// <summary>
    /// Finds dsrange rows whose characters 4 to 10 of starting_range and ending_range bracket the
    /// seven-character code. For each row it keeps the start's prefix and puts bc in place of its
    /// last seven characters, then keeps the last nine. With starting_range "1230000000" and bc
    /// "4567890", s becomes "1234567890" and "234567890" is added.
    /// </summary>
    private string[] convertBC(SqlStmt stmt, string bc)
    {
      List<string> ret = new List<string>();
      bc = bc.SetLen(7, '0');
      stmt.Add("@range", bc);
      bool b = stmt.DoSQL("select * from dsrange where substring(starting_range from 4 for 7)<=@range and substring(ending_range from 4 for 7)>=@range");
      while (b)
      {
        string s = stmt.fetch("starting_range");
        s = s.Substring(0, s.Length - 7) + bc;
        ret.Add(s.Substring(s.Length - 9));
        b = stmt.dbSkip();
      }
      return ret.ToArray();
    }

    /// <summary>
    /// Indexed by ratekey.key_type; 0 and out-of-range values leave the type as "None".
    /// </summary>
    private static String[] keyTypes = new String[] { "", "Rate", "Rate Discount", "Fixed Rate", "Fixed Discount", "Variable", "Variable Discount", "Time Minus", "Void", "-- Deposit", "Percent (%)", "-- Pass Use", "Pass Sale", "-- Card Sale", "-- Discount  Card", "Inventory Linked", "Flat Rate Disc", "Re-Rate Disc" };

    /// <summary>
    /// key is 0 when the barcode carries no key and -1 when a discount range lookup found nothing.
    /// </summary>
    private class KeyS
    {
      public int key;
      public string kName;
      public string kType;
      public double kValue;
    }

    /// <summary>
    /// Classifies by first digit. A leading "9" is a Pass, with the key in digits 1 and 2 and a
    /// date and lane read by length. A leading "1" is a Discount whose key comes from dsrange.
    /// Anything else is a Ticket dated by length, or Unknown. On the Pass and Unknown paths,
    /// lengths other than 10 or 12 leave the date at MinValue and the lane at 0.
    /// </summary>
    private void DecodeBar(string b, SqlStmt stmt, out string type, out DateTime dt, out KeyS key, out int lane)
    {
      dt = DateTime.MinValue;
      lane = 0;
      key = new KeyS();
      key.key = 0;
      string lStr = string.Empty;

      if (b.StartsWith("9"))
      {
        // For "905123456752": key "05" gives 5, the date is read from "1234", and the lane text
        // "52" gives lane 2 as an Exit Pass.
        type = "Pass";
        switch (b.Length)
        {
          case 12:
            dt = libFuncs.sJulianToDate(myConvert.ToInt(b.Substring(3, 4)));
            lStr = b.Substring(10);
            break;
          case 10:
            dt = libFuncs.ssJulianToDate(myConvert.ToInt(b.Substring(3, 3)));
            lStr = b.Substring(9);
            break;
        }
        key.key = myConvert.ToInt(b.Substring(1, 2));
      }
      else if (b.StartsWith("1"))
      {
        type = "Discount";
        stmt.Add("@range", b.Substring(1));
        bool found = stmt.DoSQL("select * from dsrange where starting_range<=@range and ending_range>=@range");
        if (!found)
        {
          // The range is retried with a leading "0", matching rows stored with one more digit.
          stmt.Add("@range", "0" + b.Substring(1));
          found = stmt.DoSQL("select * from dsrange where starting_range<=@range and ending_range>=@range");
        }
        if (found)
          key.key = stmt.ifetch("ratekey_id");
        else
          key.key = -1;
        stmt.Clear();
      }
      else
      {
        type = "Ticket";
        switch (b.Length)
        {
          case 12:
            dt = libFuncs.oJulianToDate(myConvert.ToInt64(b.Substring(0, 10)));
            lStr = b.Substring(10);
            break;
          case 10:
            dt = libFuncs.JulianToDate(myConvert.ToInt64(b.Substring(0, 8)));
            lStr = b.Substring(8);
            break;
          default:
            type = "Unknown";
            break;
        }
      }
      //  Run Lane code to lane number
      lane = myConvert.ToInt(lStr);
      //  Exit Pass Lane number
      if (lane >= 50)
      {
        lane -= 50;
        type = "Exit Pass";
      }
      key.kName = String.Empty;
      key.kType = "None";
      key.kValue = 0.0;
      // A failed discount lookup (-1) is still queried here; with no match, the name stays empty
      // and the type stays "None".
      if (key.key != 0)
      {
        stmt.Add("@key", key.key);
        if (stmt.DoSQL("select * from ratekey where shortcut_key=@key"))
        {
          key.kName = stmt.fetch("name");
          int typ = stmt.ifetch("key_type");
          if (typ > 0 && typ < keyTypes.Length)
            key.kType = keyTypes[typ];
          key.kValue = stmt.dfetch("key_value");
        }
      }
    }

    /// <summary>
    /// Codes under ten characters are left-filled from "1000000000", so "12345" becomes
    /// "1000012345".
    /// </summary>
    private void ShowData(SqlStmt stmt, string bCode)
    {
      string info = String.Empty;
      if (bCode.Length < 10)
        bCode = ("1000000000").Substring(0, 10 - bCode.Length) + bCode;
      String type;
      DateTime date;
      KeyS key;
      int lane;
      // DecodeBar runs before the tickinv query, so the fields fetched below come from the tickinv
      // row and not from a dsrange or ratekey row.
      DecodeBar(bCode, stmt, out type, out date, out key, out lane);
      stmt.Add("@bar", bCode);
      bool found = stmt.DoSQL("select * from tickinv where barcode=@bar");
      info = type + " " + bCode;
      // The tickinv in_date is used only when the barcode gave no date and the code is not a
      // Discount.
      if (found)
        if (date == DateTime.MinValue)
          if (type != "Discount")
            date = stmt.dtfetch("in_date");
      if (date != DateTime.MinValue)
        info += "\nIssued: " + date.ToString();
      if (lane != 0)
        info += "\n  Lane: " + lane.ToString();
      if (key.key != 0)
      {
        if (key.key < 0)
          info += "\nFKey lookup Failed";
        else
        {
          info += "\nFKey ID: " + key.key.ToString();
          if (key.kName.Length > 0)
            info += "\n   Name: " + key.kName;
          if (key.kType.Length > 0)
            info += "\n   Type: " + key.kType;
          if (key.kValue != 0)
            info += "\n  Value: " + key.kValue.ToString();
        }
      }

      if (found)
      {
        info += "\n\nFound in TickInv";
        if (stmt.ifetch("status") == 0)
          info += "\nStatus: NOT Used";
        else
        {
          info += "\nStatus: Used";
          DateTime od = stmt.dtfetch("out_date");
          if (od != DateTime.MinValue)
            info += "\n    on: " + od.ToString();
          // The takerid column is shown under the Lane label.
          int tId = stmt.ifetch("takerid");
          if (tId != 0)
            info += "\n  Lane: " + tId.ToString();
        }
        info += "\n Used Count: " + stmt.ifetch("used_count").ToString();
      }
      else
      {
        info += "\n\nNOT Found in TickInv";
        if (stmt.LastError != String.Empty)
          info += "\n" + stmt.LastError;
      }
      lblStatus.Text = info;
      lblStatus.Visible = true;
    }


    private void CheckBarcode(string bCode)
    {
      lbxBarcodes.Visible = false;
      lblStatus.Visible = false;
      string connParams = GetConnParams();
      SqlConn conn = new SqlConn();
      try
      {
        conn.ConnectionData = connParams;
        if (conn.dbConnect())
        {
          SqlStmt stmt = new SqlStmt(conn);
          // A nine-character code with a leading "0" gets a "1" in front, for example "012345678"
          // becomes "1012345678", and this skips the short-code path.
          if (bCode.Length == 9 && bCode.StartsWith("0"))
            bCode = "1" + bCode;
          if (bCode.Length < 10)
          {
            //  See if we have multiple possibilities
            lbxBarcodes.Items.Clear();
            bool found = false;
            //  Split the char and see if the 7 digits match
            string[] bcs = convertBC(stmt, bCode);
            if (bcs.Length > 0)
            {
              // Several matching ranges are listed for the user; picking one re-enters
              // CheckBarcode through lbxBarcodes_SelectedIndexChanged.
              if (bcs.Length > 1)
              {
                foreach (string s in bcs)
                  lbxBarcodes.Items.Add(s);
                lbxBarcodes.Visible = true;
              }
              else
              {
                // With one range, tickinv is tried with "1" and then "10" in front of the
                // nine-character code, for example "1234567890" and then "10234567890". The loop
                // stops at the first prefix that finds rows.
                foreach (string s in bcs)
                {
                  found = false;
                  string key = "1";
                  for (int i = 0; i <= 1 && !found; i++)
                  {
                    if (i > 0)
                      key += "0";
                    stmt.Add("@barcode", key + s);
                    found = stmt.DoSQL("select * from tickinv where barcode=@barcode");
                  }
                  while (found)
                  {
                    lbxBarcodes.Items.Add(stmt.fetch("barcode"));
                    found = stmt.dbSkip();
                  }
                }
                // Exactly one hit replaces bCode; with no hits, the typed code goes on to ShowData
                // unchanged.
                if (lbxBarcodes.Items.Count == 1)
                  bCode = (string)lbxBarcodes.Items[0];
                else if (lbxBarcodes.Items.Count > 1)
                  lbxBarcodes.Visible = true;
              }
            }
          }
          if (!lbxBarcodes.Visible)
            ShowData(stmt, bCode);
        }
      }
      catch (Exception ex)
      {
        // Exceptions from the lookups and from ShowData are also reported under this caption.
        MessageBox.Show("Connection Error: " + ex.Message);
      }
      finally
      {
        // Runs even when dbConnect returned false or a query threw.
        conn.Close();
        conn = null;
      }
    }

    private void btnClose_Click(object sender, EventArgs e)
    {
      Application.Exit();
    }
    
  }
}
