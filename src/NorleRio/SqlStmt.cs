/*
 * Runs SQL through one ODBC command and its data reader on a shared SqlConn, and offers typed
 * reads of the current row. Every execution goes through the private DoSql. DoSql closes the
 * previous reader and asks the parent to connect. It then rewrites named "@" parameters to
 * positional "?" marks with ParseKeys, binds values from the parameter Hashtable in mark order,
 * and runs either ExecuteReader or ExecuteNonQuery. Failures are caught, logged to the parent's
 * Mess and kept in LastError, and lost-connection messages are raised through the static
 * TransportErrorEvent. The fetch methods use a column-name cache that is filled lazily from the
 * reader schema and emptied whenever the reader closes.
 */
using System;
using System.Data.Odbc;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace NorleRio
{
  public class SqlStmt : IDisposable
  {
    public bool IgnoreReplicate = true;

    #region Events
    //----------------------------
    public delegate void TimeOverEventHandler( object sender,
                                               double totSecs,
                                               string func, string cmd );
    /// <summary>
    /// Static, so one invocation list serves every statement in the process.
    /// </summary>
    private static TimeOverEventHandler timeOverHandler = null;

    /// <summary>
    /// The add accessor skips a delegate that is already in the invocation list, so subscribing the
    /// same handler twice still calls it once per timing report.
    /// </summary>
    public static event TimeOverEventHandler TimeOverEvent
    {
      add
      {
        if ( timeOverHandler == null ||
             !timeOverHandler.GetInvocationList().Contains( value ) )
          timeOverHandler += value;
      }
      remove
      {
        timeOverHandler -= value;
      }
    }

    //------------
    public delegate void TransportErrorEventHandler( object sender );
    private static TransportErrorEventHandler transportErrorHandler = null;

    /// <summary>
    /// Uses the same duplicate-skipping add as TimeOverEvent; raised only when an error message
    /// mentions a transport-level error or a forcibly closed connection.
    /// </summary>
    public static event TransportErrorEventHandler TransportErrorEvent
    {
      add
      {
        if ( transportErrorHandler == null ||
             !transportErrorHandler.GetInvocationList().Contains( value ) )
          transportErrorHandler += value;
      }
      remove
      {
        transportErrorHandler -= value;
      }
    }

    //----------------------------
    #endregion

    private OdbcCommand cmd = null;
    /// <summary>
    /// Holds the reader from the last SELECT or EXEC; it is null after a non-query, after a
    /// failure, and after rdrClose.
    /// </summary>
    private OdbcDataReader rdr = null;

    private SqlConn fParent;

    /// <summary>
    /// Holds placeholder names in the order they occur in the SQL text, one entry per occurrence.
    /// ParseKeys lower-cases them, and DoSql replaces them with the caller's key spelling so they
    /// can index SQLParams.
    /// </summary>
    private ArrayList ParamKeys = new ArrayList();
    public string LastError = string.Empty;
    /// <summary>
    /// Holds values to bind, keyed by field name with or without "@". It is cleared after binding
    /// and after a failure, so parameters apply to one execution only.
    /// </summary>
    private Hashtable SQLParams = new Hashtable();
    public int RowsAffected = 0;

    /// <summary>
    /// True only when this statement built its own SqlConn. In that case Close also closes the
    /// connection and dbConnect(string) is allowed.
    /// </summary>
    private bool createdSqlConn = false;
    /// <summary>
    /// True when there is no current row; set from HasRows after execution and from each Read in
    /// dbSkip.
    /// </summary>
    private bool rdrEOF = true;

    /// <summary>
    /// Holds the lower-cased column names of the current reader, filled on the first name or index
    /// lookup.
    /// </summary>
    private List<string> frdrFields = new List<string>();

    private bool _disposed = false;

    /// <summary>
    /// Shares an existing connection; createdSqlConn stays false, so closing this statement leaves
    /// the connection open.
    /// </summary>
    public SqlStmt( SqlConn conn )
    {
      fParent = conn;
      fParent.AddStmt( this );
    }

    public Hashtable Params
    {
      get
      {
        return SQLParams;
      }
      set
      {
        SQLParams = value;
      }
    }

    //++
    public bool Connected()
    {
      if ( fParent.dbConnection != null )
        return fParent.dbConnection.State == System.Data.ConnectionState.Open;
      else
        return false;
    }

    //++
    public OdbcDataReader Reader
    {
      get
      {
        return rdr;
      }
    }
    //++
    public System.Data.DataTable DoSQLdt( string selectStr )
    {
      System.Data.DataTable dt = new System.Data.DataTable();
      DoSQLdt( selectStr, dt );
      return dt;
    }

    /// <summary>
    /// Appends result rows to dt and returns true only if at least one row was added. The load also
    /// runs for an empty result when dt has no columns yet, so a fresh table still receives the
    /// schema. Example: dt holds 3 rows and the query returns 2, so Count becomes 5 &gt; 3 and the
    /// result is true.
    /// </summary>
    public bool DoSQLdt( string selectStr, System.Data.DataTable dt )
    {
      bool b = false;
      var r = DoSQLnr( selectStr );
      if ( r != null && ( r.HasRows || dt.Columns.Count == 0 ) )
      {
        int c = dt.Rows.Count;
        dt.BeginLoadData();
        try
        {
          dt.Load( r );
        }
        finally
        {
          dt.EndLoadData();
        }
        b = dt.Rows.Count > c;
      }
      return b;
    }
    //++
    public System.Data.DataTable DoSQLmdt( string selectStr, int milliSecs )
    {
      // Returns an empty table without columns when the query fails or yields no rows.
      System.Data.DataTable dt = new System.Data.DataTable();
      var r = DoSQLnr( selectStr );
      if ( r != null && r.HasRows )
      {
        // Builds columns from the schema table's ColumnName and DataType, using the DataRow fetch
        // extension for the name.
        System.Data.DataTable schT = r.GetSchemaTable();
        if ( schT != null )
          foreach ( System.Data.DataRow sDr in schT.Rows )
            dt.Columns.Add( new System.Data.DataColumn( sDr.fetch( "ColumnName" ), ( Type ) sDr[ "DataType" ] ) );

        dt.BeginLoadData();
        try
        {
          System.Data.DataRow rw;
          while ( r.Read() )
          {
            rw = dt.NewRow();
            foreach ( System.Data.DataColumn c in dt.Columns )
              rw[ c.ColumnName ] = r[ c.ColumnName ];
            
            dt.Rows.Add( rw );

            // Pauses after every copied row; 100 rows with milliSecs 10 take at least one second.
            System.Threading.Thread.Sleep( milliSecs );
          }
        }
        finally
        {
          dt.EndLoadData();
        }
      }
      return dt;
    }


    /// <summary>
    /// Only text starting with SELECT or EXEC, in any case, opens a reader. Text with leading
    /// spaces, or any other statement, runs as a non-query and returns null.
    /// </summary>
    public OdbcDataReader DoSQLnr( string selectStr )
    {
      return DoSql( selectStr,
                    selectStr.StartsWith( "SELECT", StringComparison.CurrentCultureIgnoreCase ) ||
                    selectStr.StartsWith( "EXEC", StringComparison.CurrentCultureIgnoreCase ) );
    }

    /// <summary>
    /// For a reader, moves to the first row so fetch reads it at once, and the result says whether
    /// a row exists. For a non-query, the result says whether any row was affected. A failed select
    /// returns false.
    /// </summary>
    public bool DoSQL( string selectStr, bool select )
    {
      DoSql( selectStr, select );
      if ( rdr != null )
        return dbSkip();
      else
        if ( !select )
          return RowsAffected > 0;
        else
          return false;
    }

    public bool DoSQL( string selectStr )
    {
      return DoSQL( selectStr,
                    selectStr.StartsWith( "SELECT", StringComparison.CurrentCultureIgnoreCase ) ||
                    selectStr.StartsWith( "EXEC", StringComparison.CurrentCultureIgnoreCase ) );
    }
    /// <summary>
    /// Detaches the parent's message log for this one call, so errors only reach LastError, then
    /// puts the log back.
    /// </summary>
    public bool DoSQLne( string selectStr )
    {
      var m = fParent.Mess;
      fParent.Mess = null;
      var rc = DoSQL( selectStr,
                      selectStr.StartsWith( "SELECT", StringComparison.CurrentCultureIgnoreCase ) ||
                      selectStr.StartsWith( "EXEC", StringComparison.CurrentCultureIgnoreCase ) );
      fParent.Mess = m;
      return rc;
    }

    /// <summary>
    /// The arguments are put into the SQL text by string.Format, not bound as parameters; FixQuote
    /// doubles single quotes for string literals.
    /// </summary>
    public bool DoSQLFormat( string selectStr, params object[] args )
    {
      return DoSQL( string.Format( selectStr, args ) );
    }

    //++
    private OdbcDataReader DoSql( string selectStr, bool select )
    {
      try
      {
        // Start time for the duration passed to TimeOverEvent.
        TimeSpan t0 = new TimeSpan( DateTime.Now.Ticks );

        LastError = String.Empty;
        RowsAffected = 0;

        // make sure the last reader is closed
        rdrClose();
        // Stays true until the new reader reports rows, so hasData is false after a non-query or
        // failure.
        rdrEOF = true;

        string key;
        // need to connect to the configured source
        fParent.dbConnect();

        // check the list of parameters, parse if necessary
        if ( SQLParams.Count > 0 )
        {
          ParamKeys.Clear();
          // Replaces each @name with "?" and lists the names in order of appearance.
          selectStr = ParseKeys( selectStr, ParamKeys );

          key = "";
          foreach ( DictionaryEntry e in SQLParams )
          {
            key = ( string ) e.Key;
            if ( !key.StartsWith( "@" ) )
              key = "@" + key;
            // Sets every case-insensitive occurrence back to the caller's exact key, so the
            // Hashtable lookup below matches. Example: key "CustId" with text "@custid ...
            // @CUSTID" sets both slots to "CustId". A key given without "@" is matched as "@key"
            // but stored as given. Names with no entry stay lower case and are skipped when
            // binding.
            for ( int i = ParamKeys.IndexOf( key.ToLower() ); i >= 0; i = ParamKeys.IndexOf( key.ToLower(), i + 1 ) )
              ParamKeys[ i ] = ( string ) e.Key;
          }
        }

        // The command is created lazily and reused; rdrClose and cmdAbort set it to null, so a new
        // one is made on the next call.
        if ( cmd == null )
          if ( fParent.dbConnection != null )
            cmd = fParent.dbConnection.CreateCommand();

        // The exception below is caught by this method's own handler and ends up in LastError like
        // any SQL error.
        if ( cmd != null )
        {
          cmd.Parameters.Clear();
          cmd.CommandText = selectStr;
          // Enlists the command in the parent's open transaction, if any, before it runs.
          if ( fParent.InTransaction() )
            cmd.Transaction = fParent.GetTransaction();

          if ( SQLParams.Count > 0 )
          {
            // ODBC binds parameters by position, so they are added in ParamKeys order, once per
            // "?" mark; a name used twice is added twice.
            for ( int i = 0; i < ParamKeys.Count; i++ )
            {
              string dataField = ( string ) ParamKeys[ i ];
              if ( SQLParams.ContainsKey( dataField ) )
                cmd.Parameters.Add( new OdbcParameter( dataField, SQLParams[ dataField ] ) );
            }
            SQLParams.Clear();
          }

          // create datareader
          cmd.CommandTimeout = fParent.defTimeOut;

          if ( select )
            rdr = cmd.ExecuteReader();
          else
          {
            RowsAffected = cmd.ExecuteNonQuery();
            // make note that there is no reader
            rdr = null;
          }

          try
          {
            // Handler exceptions are swallowed so that a failing subscriber cannot turn a
            // successful query into an error.
            if ( timeOverHandler != null )
            {
              timeOverHandler( this, ( new TimeSpan( DateTime.Now.Ticks ) ).Subtract( t0 ).TotalSeconds, "DoSQL", selectStr );
            }
          }
          catch { }
        }
        else
          throw new Exception( "Not Connected to DataSource!" );
      }
      catch ( Exception ex )
      {
        // Logs nothing when Mess is null, or when ignoreDupErr is set and the message is a
        // duplicate-key insert.
        if ( fParent.Mess != null )
        {
          //"Cannot insert duplicate key row in object 'Customer' with unique index 'icCustomer'."
          //"Violation of PRIMARY KEY constraint 'PK_Order'. Cannot insert duplicate key in object 'Order'."
          if ( !( fParent.ignoreDupErr && ex.Message.Contains( "Cannot insert duplicate key row" ) ) )
          {
            // When maxErrMess is 0, only the error message is logged, prefixed with "SQL Error -
            // ". Otherwise the SQL is logged first and the message follows indented by spaces. A
            // positive maxErrMess shortens the SQL: with 20 and a 50-character statement, the
            // first 20 characters plus "..." are logged.
            string limitStr = "            ";
            if ( fParent.maxErrMess == 0 )
              limitStr = "SQL Error - ";
            else
              fParent.Mess.Flush( "SQL Error - " + (
                                  fParent.maxErrMess > 0 && selectStr.Length > fParent.maxErrMess ?
                                  selectStr.Substring( 0, fParent.maxErrMess ) + "..." :
                                  selectStr ) );
            fParent.Mess.Flush( limitStr + ex.Message );
          }
        }
        LastError = ex.Message;
        // parameters not bound before the failure are dropped with it
        SQLParams.Clear();
        // Lost-connection messages raise TransportErrorEvent. Its handler runs inside this catch,
        // so an exception it throws reaches the caller.
        if ( transportErrorHandler != null )
        {
          if ( ex.Message.Contains( "transport-level error" ) ||
               ex.Message.Contains( "forcibly closed" ) )
            transportErrorHandler( this );
        }
        // Drops any partly opened reader, and its command, after a failure.
        rdrClose();
      }

      if ( rdr != null )
        rdrEOF = !rdr.HasRows;

      // This will send data back to the caller
      return rdr;
    }

    public bool DoSQL( string selectStr, ArrayList Params )
    {
      if ( Params != null )
      {
        // Reads alternating name and value items; an unpaired last item is ignored, so 5 items
        // bind two pairs.
        for ( int i = 0; ( i + 1 ) < Params.Count; i += 2 )
          Add( Params[ i ], Params[ i + 1 ] );
      }
      return DoSQL( selectStr );
    }

    //++
    public string FixQuote( string s )
    {
      return s.Replace( "'", "''" );
    }

    //++
    public bool dbSkip()
    {
      // Returns false with no reader, at the end of rows, or on error. On error it logs, sets
      // LastError, and may raise TransportErrorEvent.
      bool ret = false;

      // do we have a valid reader?
      if ( rdr != null )
      {
        try
        {
          TimeSpan t0 = new TimeSpan( DateTime.Now.Ticks );
          ret = rdr.Read();
          // Keeps hasData in step with the reader position.
          rdrEOF = ! ret;
          if ( timeOverHandler != null )
          {
            timeOverHandler( this, ( new TimeSpan( DateTime.Now.Ticks ) ).Subtract( t0 ).TotalSeconds, "dbSkip", cmd.CommandText );
          }
        }
        catch ( Exception ex )
        {
          if ( fParent.Mess != null )
            fParent.Mess.Flush( "dbSkip() Exception - " + ex.Message );
          LastError = ex.Message;
          if ( transportErrorHandler != null )
          {
            if ( ex.Message.Contains( "transport-level error" ) ||
                 ex.Message.Contains( "forcibly closed" ) )
              transportErrorHandler( this );
          }
        }
      }

      return ret;
    }
    
    /// <summary>
    /// Hashtable.Add throws ArgumentException for a key that is already present. This runs outside
    /// DoSql's handler, so the exception reaches the caller.
    /// </summary>
    public void Add( object field, object data )
    {
      SQLParams.Add( field, data );
    }
    
    public Hashtable SqlParameters
    {
      get
      {
        return SQLParams;
      }
    }

    /// <summary>
    /// Discards pending parameters and marks no current row; an open reader stays open.
    /// </summary>
    public void Clear()
    {
      SQLParams.Clear();
      rdrEOF = true;
    }

    //++
    public static MessLog stmtMess
    {
      get
      {
        return _sMess;
      }

      set
      {
        _sMess = value;
      }
    }

    public bool hasData()
    {
      return !rdrEOF;
    }

    /// <summary>
    /// Returns null for an index outside the cached column list, or when the read throws (for
    /// example, no current row). A database NULL comes back as DBNull, not null.
    /// </summary>
    public object ofetch( int column )
    {
      if ( rdrColumn( column ) )
        try
        {
          return rdr[ column ];
        }
        catch
        {
          return null;
        }
      else
        return null;
    }
    public object ofetch( string field )
    {
      // The name lookup ignores case; an unknown name gives null.
      int col = rdrFieldToColumn( field );
      if ( col >= 0 )
        try
        {
          return rdr[ col ];
        }
        catch
        {
          return null;
        }
      else
        return null;
    }

    //++
    public string fetch( string field )
    {
      object o = ofetch( field );
      // Trims trailing spaces, such as the padding of fixed-width character columns.
      return myConvert.ToString( o ).TrimEnd();
    }
    public bool bfetch( string field )
    {
      return myConvert.ToBoolean( ofetch( field ) );
    }
    public double dfetch( string field )
    {
      return myConvert.ToDouble( ofetch( field ) );
    }
    public decimal cfetch( string field )
    {
      return myConvert.ToDecimal( ofetch( field ) );
    }
    public bool tfetch( string field )
    {
      // Treats any nonzero integer value as true.
      return ifetch( field ) != 0;
    }
    public int ifetch( string field )
    {
      return myConvert.ToInt32( ofetch( field ) );
    }
    public long lfetch( string field )
    {
      return myConvert.ToInt64( ofetch( field ) );
    }
    public DateTime dtfetch( string field )
    {
      return myConvert.ToDateTime( ofetch( field ) );
    }
    public byte[] btfetch( string field )
    {
      return myConvert.ToByteArray( ofetch( field ) );
    }
    public List<string> lsfetch( string field )
    {
      return lsfetch( field, ',' );
    }
    /// <summary>
    /// An empty field gives an empty list, not a list holding one empty string.
    /// </summary>
    public List<string> lsfetch( string field, char sep )
    {
      List<string> ret = new List<string>();
      string s = fetch( field );
      if ( s != string.Empty )
        ret = new List<string>( s.Split( sep ) );
      return ret;
    }
    public List<int> lifetch( string field )
    {
      return lifetch( field, string.Empty, ',' );
    }
    public List<int> lifetch( string field, string defVals )
    {
      return lifetch( field, defVals, ',' );
    }
    /// <summary>
    /// Uses defVals only when the field is empty; field "" with defVals "1,2" gives [1, 2], and
    /// field "3,4" gives [3, 4].
    /// </summary>
    public List<int> lifetch( string field, string defVals, char sep )
    {
      List<int> ret = new List<int>();
      string s = fetch( field );
      if ( s == string.Empty && defVals != string.Empty )
        s = defVals;
      if ( s != string.Empty )
        ret = new List<int>( Array.ConvertAll( s.Split( sep ), new Converter<string, int>( myConvert.ToInt ) ) );
      return ret;
    }

    //++
    public bool IsNull( string field )
    {
      // Only a real database NULL counts; an unknown field yields null, which is not DBNull, so
      // the result is false.
      return ofetch( field ) is DBNull;
    }

    //++
    public bool nullDate( string field )
    {
      // True when the converted value equals DateTime.MinValue.
      return dtfetch( field ) == DateTime.MinValue;
    }

    //++
    public void cmdAbort()
    {
      // Cancels and drops the command but leaves the reader alone; the next DoSql creates a new
      // command.
      if ( cmd != null )
      {
        try
        {
          cmd.Cancel();
        }
        catch { }
        cmd = null;
      }
    }

    //++
    public void rdrClose()
    {
      // Cancels and discards the command before closing the reader. The field cache is cleared
      // even when there is no reader.
      if ( rdr != null )
      {
        // cancel a command-in-progress       
        if ( cmd != null )
        {
          try
          {
            cmd.Cancel();
          }
          catch { }
          cmd = null; // clear it, we will open another on the next DoSQL...
        }

        if ( !rdr.IsClosed )
          try
          {
            rdr.Close();
          }
          catch { }

        rdr = null;
      }
      frdrFields.Clear();
    }

    //++
    private void rdrGetFieldList()
    {
      // The first column of GetSchemaTable is ColumnName. The cache is filled once per reader; on
      // an error it stays empty, so later lookups give -1 or false.
      try
      {
        // add fieldname to list if not already present
        if ( frdrFields.Count < 1 )
        {
          if ( rdr != null )
          {
            System.Data.DataTable schT = rdr.GetSchemaTable();
            if ( schT != null )
              foreach ( System.Data.DataRow sRow in schT.Rows )
                frdrFields.Add( sRow[ 0 ].ToString().ToLower() );
          }
        }
      }
      catch { }
    }
    //++
    public int rdrFieldToColumn( string field )
    {
      rdrGetFieldList();
      return frdrFields.IndexOf( field.ToLower() );
    }
    //++
    public bool rdrColumn( int c )
    {
      rdrGetFieldList();
      return ( c >= 0 && c < frdrFields.Count );
    }

    //++
    public string[] rdrFields()
    {
      rdrGetFieldList();
      return frdrFields.ToArray();
    }

    //++
    public string[] rdrTypes()
    {
      // Gives each column's DataType entry as text, in column order; empty when there is no reader
      // or the schema read fails.
      List<string> ret = new List<string>();
      try
      {
        if ( rdr != null )
        {
          System.Data.DataTable schT = rdr.GetSchemaTable();
          if ( schT != null )
            foreach ( System.Data.DataRow sRow in schT.Rows )
            {
              ret.Add( sRow.fetch( "DataType" ) );
            }
        }
      }
      catch { }
      return ret.ToArray();
    }
    //++
    public string[][] rdrGetStructure()
    {
      // Gives the whole schema table as strings, or an empty array when there is no reader or an
      // error occurs.
      string[][] ret = new string[0][];
      try
      {
        if ( rdr != null )
          ret = myConvert.DataTableToStringArray( rdr.GetSchemaTable() );
      }
      catch { }
      return ret;
    }

    //++
    public void Close( bool Remove )
    {
      // Closes the reader first, then disposes the command, unregisters from the parent when
      // Remove is true, and closes the connection only if this statement created it.
      rdrClose();

      if ( cmd != null )
      {
        cmd.Dispose();
        cmd = null;
      }

      if ( Remove )
        fParent.RemoveStmt( this );

      if ( createdSqlConn )
        fParent.Close();
    }
    public void Close()
    {
      Close( true );
    }
    public SqlConn Conn
    {
      get
      {
        return fParent;
      }
    }

    /// <summary>
    /// A statement-owned connection from a config string; the static stmtMess log, when set,
    /// becomes its message log.
    /// </summary>
    public SqlStmt( string configString )
    {
      // get parentSqlConn
      fParent = new SqlConn( configString );
      fParent.AddStmt( this );

      if ( _sMess != null )
        fParent.Mess = _sMess;

      createdSqlConn = true;
    }
    /// <summary>
    /// Like the config-string constructor but with an empty config, and it does not apply stmtMess.
    /// </summary>
    public SqlStmt()
    {
      // get parentSqlConn
      fParent = new SqlConn( string.Empty );
      fParent.AddStmt( this );
      createdSqlConn = true;
    }

    ~SqlStmt()
    {
      Dispose( false );
    }
    public void Dispose()
    {
      Dispose( true );
      // This object will be cleaned up by the Dispose method.
      // Therefore, you should call GC.SupressFinalize to
      // take this object off the finalization queue 
      // and prevent finalization code for this object
      // from executing a second time.
      GC.SuppressFinalize( this );
    }
    // Dispose(bool disposing) executes in two distinct scenarios.
    // If disposing equals true, the method has been called directly
    // or indirectly by a user's code. Managed and unmanaged resources
    // can be disposed.
    // If disposing equals false, the method has been called by the 
    // runtime from inside the finalizer and you should not reference 
    // other objects. Only unmanaged resources can be disposed.

    protected virtual void Dispose( bool disposing )
    {
      // Check to see if Dispose has already been called.
      if ( _disposed )
        return;
      // If disposing equals true, dispose all managed 
      // and unmanaged resources.
      if ( disposing )
      {
        Close();
      }
      _disposed = true;
    }

    /// <summary>
    /// Wraps a caller's OdbcConnection; createdSqlConn stays false, so Close does not close it and
    /// dbConnect(string) returns false.
    /// </summary>
    public SqlStmt( OdbcConnection connDb )
    {
      // get parentSqlConn
      fParent = new SqlConn( connDb );
      fParent.AddStmt( this );
    }

    public OdbcConnection dbConnection
    {
      get
      {
        return fParent.dbConnection;
      }
    }

    //++
    public bool dbConnect( string configString )
    {
      // Only a statement that created its own connection may reconnect it with new settings.
      if ( createdSqlConn )
        return fParent.dbConnect( configString );
      else
        return false;
    }

    public bool dbConnect()
    {
      return dbConnect( string.Empty );
    }

    //++
    public string ConnectionData
    {
      // Setting ConnectionData clears ConfigStr, and ConfigStr does the reverse, so only the most
      // recently set one stays on the parent.
      set
      {
        fParent.ConfigStr = "";
        fParent.ConnectionData = value;
      }
      get
      {
        return fParent.ConnectionData;
      }
    }
    public string ConfigStr
    {
      set
      {
        fParent.ConnectionData = "";
        fParent.ConfigStr = value;
      }
      get
      {
        return fParent.ConfigStr;
      }
    }

    //++
    public MessLog Mess
    {
      set
      {
        fParent.Mess = value;
      }
      get
      {
        return fParent.Mess;
      }
    }

    /// <summary>
    /// Lives on the parent, so it applies to every statement sharing the connection.
    /// </summary>
    public int cmdTimeOut
    {
      get
      {
        return fParent.defTimeOut;
      }
      set
      {
        fParent.defTimeOut = value;
      }
    }

    //++
    private static string ParseKeys( string select, ArrayList keys )
    {
      // Each "@" starts a name that runs through letters, digits and underscores. Example: "WHERE
      // id=@id AND n=@name1" gives "@id" and "@name1".
      keys.Clear();

      int i = -1;
      string param = String.Empty;
      int j;

      while ( true )
      {
        try
        {
          i = select.IndexOf( "@", i + 1 );
          if ( i >= 0 )
          {
            j = i + 1;
            while ( j < select.Length )
            {
              if ( select[ j ] < 'A' && !( select[ j ] >= '0' && select[ j ] <= '9' ) )
                break;
              if ( select[ j ] > 'z' )
                break;
              if ( select[ j ] != '_' && !( select[ j ] <= 'Z' || select[ j ] >= 'a' ) )
                break;
              j++;
            }
            param = select.Substring( i, j - i );
            keys.Add( param );
          }
          else
            break;
        }
        catch
        {
          break;
        }
      }

      // remove longer ones first, shorted ones
      // may be foiled by a partial match string...
      string ret = select;

      try
      {
        ArrayList k = new ArrayList( keys );

        while ( k.Count > 0 )
        {
          int p = 0;
          int m = 0;
          for ( j = 0; j < k.Count; j++ )
          {
            int l = k[ j ].ToString().Length;
            if ( l > m )
            {
              m = l;
              p = j;
            }
          }
          // Replace changes every occurrence, so a repeated name finds nothing on later passes,
          // while keys still keeps one entry per occurrence for binding.
          ret = ret.Replace( k[ p ].ToString(), "?" );
          k.RemoveAt( p );
        }
      }
      catch { }
      // Lower case lets DoSql match keys without regard to case.
      for ( j = 0; j < keys.Count; j++ )
        keys[ j ] = keys[ j ].ToString().ToLower();

      return ret;
    }

    /// <summary>
    /// Counts removed characters, so the count for a one-character ch is its number of occurrences;
    /// ch "ab" in "abab" gives 4.
    /// </summary>
    public static int CountChars( string ch, string s )
    {
      return s.Length - s.Replace( ch, string.Empty ).Length;
    }
    #region Static Members
    private static MessLog _sMess = null;
    #endregion
  }
}
