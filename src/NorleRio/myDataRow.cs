/*
 * Gives null-tolerant, typed reads of ADO.NET DataRow values, both as extension methods and
 * through the myDataRow wrapper. Value reads go through ofetch, which returns null when the row,
 * its table or the column is missing, or when the value is DBNull. The typed helpers pass that
 * null on to myConvert. The wrapper also keeps a lazily filled list of lower-cased column names
 * for index lookup, reset when a new row is assigned. It can parse date text with a format
 * adjusted to the text's AM/PM marker and number of time parts.
 */
using System;
using System.Collections.Generic;

namespace NorleRio
{
  public static class DataRowExt
  {
    public static bool ColumnExists( this System.Data.DataRow dr, string field )
    {
      bool ret = false;
      if ( dr.Table != null )
        ret = dr.Table.Columns.Contains( field );
      return ret;
    }

    /// <summary>
    /// Unlike SqlStmt.ofetch, this turns DBNull into null, so a NULL and a missing column look the
    /// same.
    /// </summary>
    public static object ofetch( this System.Data.DataRow dr, string field )
    {
      if ( ColumnExists( dr, field ) )
        if ( !( dr[ field ] is DBNull ) )
          return dr[ field ];
      return null;
    }
    public static string fetch( this System.Data.DataRow dr, string field )
    {
      return myConvert.ToString( ofetch( dr, field ) ).TrimEnd();
    }
    public static string sfetch( this System.Data.DataRow dr, string field )
    {
      return myConvert.ToString( ofetch( dr, field ) ).TrimEnd();
    }
    public static bool bfetch( this System.Data.DataRow dr, string field )
    {
      return myConvert.ToBoolean( ofetch( dr, field ) );
    }
    public static double dfetch( this System.Data.DataRow dr, string field )
    {
      return myConvert.ToDouble( ofetch( dr, field ) );
    }
    public static int ifetch( this System.Data.DataRow dr, string field )
    {
      return myConvert.ToInt32( ofetch( dr, field ) );
    }
    /// <summary>
    /// Returns false, with i left at 0, for a missing or NULL value or when Convert.ToInt32 throws,
    /// as for the text "abc".
    /// </summary>
    public static bool ifetch( this System.Data.DataRow dr, string dn, out int i )
    {
      i = 0;
      bool ret = false;
      try
      {
        object o = ofetch( dr, dn );
        if ( o != null )
        {
          i = Convert.ToInt32( o );
          ret = true;
        }
      }
      catch
      {
        ret = false;
      }
      return ret;
    }
    public static long lfetch( this System.Data.DataRow dr, string field )
    {
      return myConvert.ToInt64( ofetch( dr, field ) );
    }
    public static DateTime dtfetch( this System.Data.DataRow dr, string field )
    {
      return myConvert.ToDateTime( ofetch( dr, field ) );
    }
    /// <summary>
    /// Text containing "/" is parsed as a full date; anything else is read as a time applied to the
    /// given date.
    /// </summary>
    public static DateTime dtfetch( this System.Data.DataRow dr, string name, DateTime date )
    {
      DateTime ret = date;
      string s = dr.fetch( name );
      if ( s.Contains( "/" ) )
        ret = myConvert.ToDateTime( s );
      else
        ret = myConvert.ToTime( dr.fetch( name ), date );
      return ret;
    }
  }

  public class myDataRow
  {
    private System.Data.DataRow dr;

    /// <summary>
    /// Holds the lower-cased column names of the current row's table, built on first use.
    /// </summary>
    private List<string> fdrFields = new List<string>();

    public myDataRow()
    {
    }

    public myDataRow( System.Data.DataRow pdr )
    {
      dr = pdr;
    }

    /// <summary>
    /// Setting a new row empties the name cache, so names from the previous table are not reused.
    /// </summary>
    public System.Data.DataRow DataRow
    {
      set
      {
        dr = value;
        fdrFields.Clear();
      }
      get
      {
        return dr;
      }
    }

    public bool ColumnExists( string field )
    {
      bool ret = false;
      if ( dr != null )
        if ( dr.Table != null )
          ret = dr.Table.Columns.Contains( field );
      return ret;
    }
    /// <summary>
    /// Valid for an index from 0 to one below the table's column count.
    /// </summary>
    public bool ColumnExists( int col )
    {
      bool ret = false;
      if ( col >= 0 )
        if ( dr != null )
          if ( dr.Table != null )
            ret = dr.Table.Columns.Count > col;
      return ret;
    }

    public object ofetch( string field )
    {
      if ( ColumnExists( field ) )
        if ( !( dr[ field ] is DBNull ) )
          return dr[ field ];
      return null;
    }
    public object ofetch( int dc )
    {
      if ( ColumnExists( dc ) )
        if ( !( dr[ dc ] is DBNull ) )
          return dr[ dc ];
      return null;
    }
    public string fetch( int dc )
    {
      return myConvert.ToString( ofetch( dc ) ).TrimEnd();
    }
    public string fetch( string dn )
    {
      return myConvert.ToString( ofetch( dn ) ).TrimEnd();
    }
    public string sfetch( string dn )
    {
      return fetch( dn );
    }
    public bool bfetch( string dn )
    {
      return myConvert.ToBoolean( ofetch( dn ) );
    }
    public double dfetch( string dn )
    {
      return myConvert.ToDouble( ofetch( dn ) );
    }
    /// <summary>
    /// Succeeds only when the stored value is already a double; an int or decimal column gives
    /// false with d at 0.
    /// </summary>
    public bool dfetch( string dn, out double d )
    {
      d = 0;
      bool ret = false;
      try
      {
        object o = ofetch( dn );
        if ( o != null )
          if ( o is double )
          {
            d = ( double ) o;
            ret = true;
          }
      }
      catch
      {
        ret = false;
      }
      return ret;
    }
    public int ifetch( int dc )
    {
      return myConvert.ToInt32( ofetch( dc ) );
    }
    public int ifetch( string dn )
    {
      return myConvert.ToInt32( ofetch( dn ) );
    }
    public bool ifetch( string dn, out int i )
    {
      i = 0;
      bool ret = false;
      try
      {
        object o = ofetch( dn );
        if ( o != null )
        {
          i = Convert.ToInt32( o );
          ret = true;
        }
      }
      catch
      {
        ret = false;
      }
      return ret;
    }

    /// <summary>
    /// Removes every occurrence of each character in chars; s "a-b c" with chars "- " gives "abc".
    /// </summary>
    public static string RemoveChars( string s, string chars )
    {
      string ret = s;
      for ( int i = 0; i < chars.Length; i++ )
        ret = ret.Replace( chars.Substring( i, 1 ), string.Empty );
      return ret;
    }

    public static int CountChars( string ch, string s )
    {
      return s.Length - s.Replace( ch, string.Empty ).Length;
    }

    /// <summary>
    /// Adjusts a date format to the text it must parse. Example: s "10:30" with fmt "h:mm:ss tt"
    /// has no AM/PM, so it becomes "H:mm:ss", and with 2 colons against 1, ":ss" is removed to give
    /// "H:mm". The reverse case: s "10:30:15 PM" with fmt "H:mm" becomes "h:mm tt", then ":s" is
    /// put before the space, giving "h:mm:s tt".
    /// </summary>
    private string FormatCheck( string s, string pfmt )
    {
      string fmt = pfmt;

      try
      {
        bool exists = s.Contains( "AM" ) || s.Contains( "PM" );
        string remStr;
        if ( fmt.Contains( "tt" ) )
        {
          if ( !exists )
          {
            remStr = " tt";
            if ( !fmt.Contains( remStr ) )
              remStr = "tt";
            fmt = fmt.Replace( remStr, string.Empty );
            fmt = fmt.Replace( "h:", "H:" );
          }
        }
        else
        {
          if ( exists )
          {
            fmt += " tt";
            fmt = fmt.Replace( "H:", "h:" );
          }
        }

        int pc = CountChars( ":", fmt );
        int dc = CountChars( ":", s );
        if ( pc != dc )
        {
          int i = fmt.LastIndexOf( ":" );
          int t = fmt.LastIndexOf( " " );
          // When no space follows the last colon, seconds are appended at the end of the format.
          if ( i > t )
            t = fmt.Length;
          if ( pc > dc )
          {
            remStr = ":ss";
            if ( !fmt.Contains( remStr ) )
              remStr = ":s";
            fmt = fmt.Replace( remStr, string.Empty );
          }
          else
            fmt = fmt.Substring( 0, t ) + ":s" + fmt.Substring( t );
        }
      }
      catch { }

      return fmt;
    }
    public DateTime dtfetch( string dn )
    {
      return myConvert.ToDateTime( ofetch( dn ) );
    }
    /// <summary>
    /// Returns false with dt at DateTime.MinValue if any step throws while reading or parsing.
    /// </summary>
    public bool dtfetch( string dn, string fmt, out DateTime dt )
    {
      dt = DateTime.MinValue;
      bool ret = false;
      try
      {
        string s = sfetch( dn );
        fmt = FormatCheck( s, fmt );
        dt = myConvert.StrToDate( s, fmt.TrimEnd() );
        ret = true;
      }
      catch
      {
        ret = false;
      }
      return ret;
    }

    /// <summary>
    /// Filled once per row assignment from the row's table columns; an error leaves it empty, so
    /// lookups give -1 or false.
    /// </summary>
    private void drGetFieldList()
    {
      try
      {
        // add fieldname to list if not already present
        if ( fdrFields.Count < 1 )
        {
          if ( dr != null )
          {
            System.Data.DataTable schT = dr.Table;
            if ( schT != null )
              foreach ( System.Data.DataColumn c in schT.Columns )
                fdrFields.Add( c.ColumnName.ToLower() );
          }
        }
      }
      catch { }
    }
    //++
    public int drFieldToColumn( string field )
    {
      drGetFieldList();
      // Ignores case and returns -1 for an unknown name.
      return fdrFields.IndexOf( field.ToLower() );
    }
    //++
    public bool drColumn( int c )
    {
      drGetFieldList();
      return ( c >= 0 && c < fdrFields.Count );
    }
  }
}
