using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Odbc;
using System.Reflection;
using System.Configuration;

namespace NorleRio
{
	public class SqlConn : IDisposable
	{
		public const string USER_PASS_APP_KEY = "myExtraSettings";
		public const string USER_APP_KEY = "Cypher";
		public const string PASS_APP_KEY = "CypherData";
		private OdbcConnection connDb = null;
		private OdbcTransaction trans = null;
		public string ConnectionData = string.Empty; //Actual connection String
		public int defTimeOut = 120;
		public MessLog Mess = null;
		public int maxErrMess = -1;
		public bool ignoreDupErr = false;
		public string LastError = string.Empty;
		public string ConfigStr = string.Empty; //Name of the connection string, this is used 
		//to identify which connection string to use in the case the user (mis)uses the 'Connected' method!
		private List<SqlStmt> stmts = new List<SqlStmt>();
		private bool _disposed = false;
		private List<schemaLayout> SchemaGet = new List<schemaLayout>();

		//Constructor
		public SqlConn(string connStr)
		{
			ConfigStr = connStr; //The connection string in the config file!
		}

		//Constructor
		public SqlConn()
		{

		}

		//Destructor
		~SqlConn()
		{
			Dispose(false);
		}

		//Dispose
		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		//Dispose
		protected virtual void Dispose(bool disposing)
		{
			if (_disposed)
			{
				return;
			}

			// Only an explicit Dispose closes the connection, since the finalizer must not touch
			// managed objects that may already be finalized.
			if (disposing)
			{
				// get rid of managed resources
				Close();
			}

			_disposed = true;
		}

		public OdbcConnection dbConnection
		{
			get
			{
				return connDb;
			}
		}


		//Set up transaction
		public void StartTransaction()
		{
			// Any open transaction is committed before a new one starts, so transactions never
			// nest.
			EndTransaction();
			if (connDb != null)
			{
				try
				{
					trans = connDb.BeginTransaction(IsolationLevel.ReadCommitted);
				}
				catch(Exception ex)
				{
					// On failure trans stays null and InTransaction reports false.
					if (Mess != null) Mess.Flush("StartTransaction: " + ex.Message);
				}
			}
		}
		//End transaction; false when the commit failed, with the message in LastError
		public bool EndTransaction()
		{
			bool committed = true;
			if (trans != null)
			{
				try
				{
					trans.Commit();
					trans.Dispose(); 
				}
				catch(Exception ex)
				{
					committed = false;
					LastError = ex.Message;
					if (Mess != null) Mess.Flush("EndTransaction: " + ex.Message);
				}
				// Cleared even if Commit failed, so the next call does not retry it.
				trans = null;
			}
			return committed;
		}
		//Abort Transaction
		public void RollbackTransaction()
		{
			if (trans != null)
			{
				try
				{
					trans.Rollback();
					trans.Dispose();
				}
				catch(Exception ex)
				{
					if (Mess != null) Mess.Flush("Rollback Transaction: " + ex.Message);
				}
				trans = null;
			}
		}
		//Are we in a transaction
		public bool InTransaction()
		{
			return !(trans == null);
		}
		//Get transaction object
		public OdbcTransaction GetTransaction()
		{
			return trans;
		}
		//Add a statement to the list
		public void AddStmt(SqlStmt stmt)
		{
			// Reuses a slot freed by RemoveStmt before growing the list.
			bool found = false;
			for (int i = 0; i < stmts.Count; i++)
				if (stmts[i] == null)
				{
					stmts[i] = stmt;
					found = true;
					break;
				}

			if (!found)
				stmts.Add(stmt);
		}
		//Remove a statement from the list
		public void RemoveStmt(SqlStmt stmt)
		{
			for (int i = 0; i < stmts.Count; i++)
				if (stmts[i] == stmt)
				{
					// The slot is set to null rather than removed, so the positions of other
					// statements stay fixed.
					stmts[i] = null;
					break;
				}
		}
		//
		public static string buildExpressConn(string catalog)
		{
			return buildExpressConn(catalog, @".\SqlExpress");
		}
		//
		public static string buildExpressConn(string catalog, string instance)
		{
			// {0} is the catalog and {1} the instance.
			return string.Format("Data Source={1};MultipleActiveResultSets=True;" +
					"Persist Security Info=True;Initial Catalog={0};Trusted_connection=True", catalog, instance);
		}


		//
		public static Dictionary<string, string> LoadSettings()
		{
			return LoadSettings(string.Empty);
		}
		//
		public static Dictionary<string, string> LoadSettings(string cfgFileName)
		{
			Dictionary<string, string> rc = new Dictionary<string, string>();
			Configuration config;
			// An empty file name reads the config file of the executing assembly.
			if (cfgFileName != string.Empty)
			{
				ExeConfigurationFileMap configFileMap = new ExeConfigurationFileMap();
				configFileMap.ExeConfigFilename = cfgFileName; config = ConfigurationManager.OpenMappedExeConfiguration(configFileMap, ConfigurationUserLevel.None); 
			}
			else
				config = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
			ConfigurationSectionGroup scGrp = config.GetSectionGroup("applicationSettings");
			if (scGrp != null)
			{
				foreach (ConfigurationSection sc in scGrp.Sections)
				{
					if (sc as ClientSettingsSection == null) continue;
					// Only the first section whose name ends in ".Settings", matched
					// case-insensitively, is read.
					if (sc.SectionInformation.Name.EndsWith(".Settings", true, System.Globalization.CultureInfo.CurrentCulture))
					{
						foreach (SettingElement sv in ((ClientSettingsSection)sc).Settings)
							rc.Add(sv.Name, sv.Value.ValueXml.InnerXml);
						break;
					}
				}
			}
			return rc;
		}
		//
		public static string buildConnStr(string cString)
		{
			string Connect = cString.Trim();
			Dictionary<string, string> sVals = LoadSettings();
			if (sVals.Count > 0)
			{
				if (sVals.ContainsKey(USER_PASS_APP_KEY))
				{
					// The myExtraSettings value is a template such as "User ID=;Password=". The
					// key names before '=' in its first two parts become the user and password
					// keys appended to the connection string.
					string key = sVals[USER_PASS_APP_KEY]; string[] keys = key.Split(';');
					if (keys.Length < 1) { keys = "User ID=;Password=".Split(';'); }
					if (keys.Length > 1)
					{
						if (sVals.ContainsKey(USER_APP_KEY) && sVals.ContainsKey(PASS_APP_KEY))
						{
							string addIn = string.Empty;
							string[] key2 = keys[0].Split('=');
							if (key2.Length > 0)
							{
								addIn = key2[0] + "=" + sVals[USER_APP_KEY];
								key2 = keys[1].Split('=');
								if (key2.Length > 0)
								{
									// The stored password is decrypted only here, as it is
									// appended. The settings keep the encrypted value.
									addIn += ";" + key2[0] + "=" + myEncoder.Decrypt(sVals[PASS_APP_KEY]);
									// A separator is added only when missing, so "A=1" and "A=1;"
									// both become "A=1;User ID=...".
									if (!Connect.EndsWith(";")) Connect += ";"; Connect += addIn;
								}
							}
						}
					}
				}
			}
			return Connect;
		}

		//Open database connection
		public bool dbConnect(string configString)
		{
			if (connDb == null)
			{
				try
				{
					// Precedence is an explicit config name first, then a connection string
					// already built, then the name in ConfigStr.
					if (configString == string.Empty)
					{
						if (ConnectionData == string.Empty)
							ConnectionData = GetConnectionString(ConfigStr);
					}
					else
						ConnectionData = GetConnectionString(configString);
					// When no config entry matched, ConfigStr is taken as a literal connection
					// string if it looks like one.
					if (ConnectionData == string.Empty)
						if (ConfigStr.ToLower().Contains("data source=") || ConfigStr.ToLower().Contains("database="))
							ConnectionData = ConfigStr;

					ConnectionData = SqlConn.buildConnStr(ConnectionData);
					connDb = new OdbcConnection(ConnectionData);
					connDb.Open();
				}
				catch (Exception dbEx)
				{
					// Failures are not thrown. The message goes to LastError and the method
					// returns false.
					LastError = dbEx.Message;
					if (Mess != null) Mess.Flush("dbConnect: " + dbEx.Message);
				}
			}
			else
			{
				try
				{
					// An existing connection is reopened with its current string, and the argument
					// is ignored here.
					if (connDb.State == ConnectionState.Closed) connDb.Open();
				}
				catch (Exception dbEx)
				{
					LastError = dbEx.Message;
					if (Mess != null) Mess.Flush("dbConnect: " + dbEx.Message);
				}
			}

			bool resp = false;
			if (connDb != null) resp = (connDb.State == ConnectionState.Open);
			return resp;
		}

		//Open database connection
		public bool dbConnect()
		{
			return dbConnect(string.Empty);
		}

		//Test Connection
		public bool Connected()
		{
			if (connDb != null)
				return (connDb.State == ConnectionState.Open);
			else
				return false;
		}

		//Re-open database connection
		public bool reOpen(string connData)
		{
			if (connDb != null)
			{
				try
				{
					connDb.Close();

					if (connData != string.Empty)
					{
						connDb.ConnectionString = connData;
						// Cleared so that dbConnect reuses the existing connection object with its
						// new string instead of looking up a config name.
						connData = string.Empty;
					}
					else
					{
						// With no new string, the connection is rebuilt through dbConnect from
						// ConnectionData.
						connDb.Dispose();
						connDb = null;
					}
				}
				catch
				{
				}
			}
			return dbConnect(connData);
		}

		//Close database connection
		public void Close()
		{
			// Closing commits any pending transaction rather than rolling it back.
			EndTransaction();
			// Every registered statement is closed before the connection it uses.
			foreach (SqlStmt s in stmts)
				if (s != null)
					s.Close(false);
			stmts.Clear();

			if (connDb != null)
			{
				connDb.Close();
				connDb.Dispose();
				connDb = null;
			}
		}

		//
		public string FixUpTable(string tableName)
		{
			//look for a table owner.  
			string table = tableName;
			int p = table.IndexOf(".");
			// Drops everything up to the first dot, so "dbo.Orders" gives "Orders" and "a.b.c"
			// gives "b.c". A leading dot (p = 0) is kept.
			if (p > 0) table = table.Substring(p + 1);
			//Now, I suppose I could make any table name work with brackets, but some don't work which is wrong!
			table = table.Replace("[", "").Replace("]", "");
			return table;
		}

		#region Restriction related
		//-------------------------------- Private functions
		//-------------------------------- 

		//variable used while building Restrictions
		private class schemaLayout
		{
			public string schemaName;
			public ArrayList Restrictions;
		}
		//Find schema name in schemaGet.
		private static Predicate<schemaLayout> ByName(string name)
		{
			return delegate(schemaLayout sl) { return (String.Compare(sl.schemaName, name, true) == 0); };
		}
		//List of collection names for the restrictions layout. here we should list all the names that are actual tables
		//and also the schema names that we use which are fiddled with later.
		private static string[] fCollectionNames = { "tables",		//SqlServer table collection
												 "views",			//SqlServer view collection
												 };
		//List of possible restriction names, these are used with INFORMATION_SCHEMA too as these binding names are not carried
		//through INFORMATION_SCHEMA queries!
		private static string[] fRestrictionNames =	{"owner", 
													 "table_schema", 
                                                     "table_schem", 
													 "databasename", 
													}; //since there is no 'Schema' shortcut collection, we use the same name as user
		//list of collection names that hide the actual table name in pos 3 rather than pos 2. Here we need schema names that relate
		//to tables.
		private static string[] fDetailCollectionNames = { "columns",
													 "indexcolumns",
													 "indexes",
													 };
		//List of possible restriction names for fDetailCollectionNames, used with actual collections but not schema collections
		//binding names are not carried through INFORMATION_SCHEMA queries!
		private static string[] fDetailRestrictionNames = {"table",
														 "tablename", 
														 "table_name",
												 };

		//Create a dictionary of Restrictions as used in the .Net OdbcConnection Schema functions
		public void SetupRestrictions()
		{
			// Rebuilt from scratch on every call. It needs an open connection because dbConnection
			// is used directly.
			SchemaGet.Clear();
			DataTable rest = dbConnection.GetSchema("Restrictions");
			//Build an Arrays of Restriction to Collection listings.
			if (rest != null)
			{
				List<string> restNames = new List<string>(fRestrictionNames), //Restriction names we want to monitor
							 colNames = new List<string>(fCollectionNames),	//Collections (tables etc) we want ot monitor
							 lrestNames = new List<string>(fDetailRestrictionNames),  //Restriction names for detail elements we want to monitor
							 lcolNames = new List<string>(fDetailCollectionNames),	//Detail Collections (columns fields indexes etc) we want ot monitor
							 dest, tests;
				foreach (DataRow rRow in rest.Rows)
				{
					// Collection and restriction names are lower-cased to match the lower-case
					// lookup lists.
					string SchemaName = rRow.fetch("CollectionName").ToLower();
					//the first loop is used to check collection names to find tables etc
					//The second loop is used to check collection names of details, these have hassles. especially indexes
					//where we want to know if the table defining restriction is in pos 2 or pos 3
					for (int loop = 0; loop < 2 ; loop ++)
					{
						//so first setup a list of colnames to check and then a list of restnames to test against for
						//matches
						if (loop == 0)
						{
							dest = colNames; tests = restNames; 
						}
						else
						{
							dest = lcolNames; tests = lrestNames; 
						}
						//is this one of them?
						if (dest.Contains(SchemaName))
						{ //use a variable to hold the collection name
							string restRestName = rRow.fetch("RestrictionName").ToLower();
							if (tests.Contains(restRestName))
							{ //got a restriction schema for a collection, so add to dictionary
								//check dictionary already has an entry for the current collection name
								int pos = SchemaGet.FindIndex(ByName(SchemaName));
								if (pos < 0)
								{ 
									schemaLayout sl = new schemaLayout();
									sl.schemaName = SchemaName; sl.Restrictions = new ArrayList();
									SchemaGet.Add(sl);
									pos = SchemaGet.FindIndex(ByName(SchemaName));
								}
								//now add this restriction name, there should not be 2 of them but just testing the name in the a Contains
								//list may find a 2nd entry, so there may be 2 schema entries for indexes! have to watch out for that!
								int restPos = rRow.ifetch("RestrictionNumber"); restPos--;
								// RestrictionNumber is 1-based. Nulls pad the list so the name
								// lands at index RestrictionNumber-1 when the list starts empty,
								// so number 3 gives [null,null,"table_name"]. A second matching
								// restriction for the same collection appends more padding after
								// the first.
								for (int i = 0; i < restPos; i++) SchemaGet[pos].Restrictions.Add(null);
								SchemaGet[pos].Restrictions.Add(restRestName);
							}
							// A collection found in the first list is not tested again against the
							// detail list.
							break;
						}
					}
				}
				rest = null;
			}
		}
		//
		private string[] GetRestrictions(ref string sname, string rest)
		{
			string rname = string.Empty;
			return GetRestrictions(ref sname, rest, ref rname);
		}
		//
		private string[] GetRestrictions(ref string sname, string rest, ref string rname)
		{
			// Restrictions are read from the driver once and cached. An empty cache triggers the
			// read.
			if (SchemaGet.Count == 0)
				SetupRestrictions();
			string[] restrict = new string[0];
			rname = string.Empty;

			int pos = SchemaGet.FindIndex(ByName(sname));
			// When no IndexColumns collection was found, sname is switched to Indexes so that the
			// caller queries that collection instead.
			if (pos < 0)
				if (sname == "IndexColumns")
				{
					sname = "Indexes";
					pos = SchemaGet.FindIndex(ByName(sname));
				}
			if (pos >= 0)
			{
				// This is a copy, so filling in the value never alters the cached list in
				// SchemaGet.
				ArrayList listOrest = new ArrayList(SchemaGet[pos].Restrictions);
				if (listOrest.Count > 0)
				{
					// The last restriction slot holds the name of the table or owner restriction.
					// That name is handed back in rname, and the slot is filled with the caller's
					// value, so [null,"owner"] with rest "x" becomes [null,"x"].
					rname = listOrest[listOrest.Count - 1].ToString();
					listOrest[listOrest.Count - 1] = rest;
					restrict = (string[])listOrest.ToArray(typeof(string));
				}
			}
			return restrict;
		}

		#endregion

		#region public functons

		//Table names, defaults to entire database, no views
		public string[] GetTableNames()
		{
			return GetTableNames(false, string.Empty, false);
		}
		//Table names, no views
		public string[] GetTableNames(bool view)
		{
			return GetTableNames(view, string.Empty, false);
		}
		//Table names, defaults to entire database
		public string[] GetTableNames(string owner)
		{
			return GetTableNames(false, owner, false);
		}
		//Table names, defaults to entire database
		public string[] GetTableNames(bool view, string owner)
		{
			return GetTableNames(view, owner, false);
		}
		//Check if a table exists
		public bool tableExists(string tableName)
		{
			return (GetTableNames(false).Contains(tableName, StringComparer.OrdinalIgnoreCase));
		}
		//Check if an index exists
		public bool indexExists(string tableName, string indexName)
		{
			return (GetIndexNames(tableName).Contains(indexName, StringComparer.OrdinalIgnoreCase));
		}
		//Get Index Names
		public string[] GetIndexNames(string tableName)
		{
			List<string> names = new List<string>();
			foreach (DataRow row in GetSchema(tableName, true).Rows)
			{
				string Index = row.fetch("index_name").ToLower();
				// Names are lower-cased and each is kept once, in order of first appearance.
				if (!names.Contains(Index)) names.Add(Index);
			}
			return names.ToArray();
		}
		//Table names, multiple options
		public string[] GetTableNames(bool view, string owner, bool all)
		{
			List<string> tables = new List<string>();
			try
			{
				if (!Connected()) dbConnect();
				DataTable schema = null;
				string dataType = (view)?"Views":"Tables";
				string restrictName = string.Empty;
				string[] restrictions = GetRestrictions(ref dataType, owner, ref restrictName);
				// With all set, the owner filter is skipped and every table is listed.
				if (all || restrictions.Length == 0)
					schema = dbConnection.GetSchema(dataType);
				else
				{
					schema = dbConnection.GetSchema(dataType, restrictions);
					// A filter that matches nothing falls back to the unfiltered list.
					if (schema.Rows.Count == 0)
						schema = dbConnection.GetSchema(dataType);
				}

				foreach (DataRow row in schema.Rows)
				{
					string tOwner;
					if (all)
					{
						// restrictName holds the owner column name reported by GetRestrictions,
						// which gives "owner.table".
						tOwner = row.sfetch(restrictName);
						if (tOwner.Length > 0) tOwner += ".";
					}
					else
						tOwner = string.Empty;
					bool addIn = true;
					// Rows whose TABLE_TYPE is "view" are dropped unless views were asked for.
					if (!view) addIn = (row.sfetch("TABLE_TYPE").ToLower() != "view");
					if (addIn) tables.Add(tOwner + row.sfetch("TABLE_NAME"));
				}
				schema = null;
			}
			catch
			{
			}
			// Errors are swallowed, so a failure looks like an empty database.
			return tables.ToArray();
		}
		//Get an owner using the table name
		public string GetOwner(string tableName)
		{
			string owner = string.Empty;
			string[] restrict = { null, null, null };
			// Restriction slot 2 takes the table name. Column 1 of the first row is read as the
			// owner.
			restrict[2] = tableName;
			DataTable tSchema = dbConnection.GetSchema("Tables", restrict);
			if (tSchema.Rows.Count > 0)
			{
				if (!Convert.IsDBNull(tSchema.Rows[0][1]))
					owner = myConvert.ToString(tSchema.Rows[0][1]);
			}
			return owner;
		}
		//Metadata get: Table Schema
		public DataTable GetSchema(string tableName)
		{
			return GetSchema(tableName, false);
		}
		//Metadata get: Table Schema as Array, addition for the 'Express' Expando
		public string[][] GetSchemasa(string tableName)
		{
			return myConvert.DataTableToStringArray(GetSchema(tableName));
		}
		//Metadata get: Table Schema as Array, addition for the 'Express' Expando
		public string[][] GetSchemasa(string tableName, bool index)
		{
			return myConvert.DataTableToStringArray(GetSchema(tableName, index));
		}
		//Check for a dup index
		private int checkFields(List<string> indexFields, string[] fields)
		{
			int response = 0;
			if (indexFields.Count > 0)
			{
				bool exMatch = true;
				int pos = 0;
				bool tMatch = true;
				foreach (string field in fields)
				{
					if (indexFields.Contains(field.ToLower()))
					{
						// If every field is in the index but the field list is longer, a field
						// must repeat, so this position test keeps the indexer in range.
						if (indexFields.Count() <= pos)
							exMatch = false;
						else
						{ if (indexFields[pos] != field.ToLower()) exMatch = false; }
						pos++;
					}
					else
					{
						tMatch = false;
						break;
					}
				}
				// Any field outside the index leaves tMatch false and the score at 0, whatever the
				// order.
				if (tMatch)
					if (pos == indexFields.Count()) response = (exMatch) ? 1 : 3;
					else
						if ((pos == indexFields.Count() - 1) && (indexFields.Contains("id") && !fields.Contains("id"))) response = 2;
			}
			return response;
		}
		//
		public string checkIndex(string tableName, string[] fields)
		{
			int idInc;
			return checkIndex(tableName, fields, out idInc, string.Empty);
		}
		//
		public string checkIndex(string tableName, string[] fields, out int idInc)
		{
			return checkIndex(tableName, fields, out idInc, string.Empty);
		}
		//
		public string checkIndex(string tableName, string[] fields, out int idInc, string excludeName)
		{
			idInc = 0;
			string rcn = string.Empty;
			if (fields.Length > 0)
			{
				// Sentinel meaning no index has been seen yet. Rows arrive grouped by index name,
				// so a change of name closes off the previous index's column list.
				string curIndex = "-=-=-";
				int state = 0;
				List<string> iFields = new List<string>();
				DataTable iTab = GetSchema(tableName, true);
				foreach (DataRow row in iTab.Rows)
				{
					string iName = row["index_name"].ToString().ToLower();
					if (iName != curIndex)
					{
						// excludeName is compared in lower case, so an index can be skipped
						// however its name is cased.
						if (curIndex != "-=-=-" && curIndex != excludeName.ToLower())
						{
							state = checkFields(iFields, fields);
							if (state > 0)
							{
								idInc = state; rcn = curIndex;
								// An exact match ends the search. A weaker score is kept, but a
								// later index may still replace it.
								if (state == 1)
								{
									break;
								}
							}
						}
						curIndex = iName;
						iFields.Clear();
					}
					string field = row["column_name"].ToString().ToLower();
					iFields.Add(field);
				}
				// the last index.
				if (idInc != 1)
				{
					// The final index never sees a name change inside the loop, so it is scored
					// here. With no rows at all the column list is empty and scores 0.
					if (curIndex != excludeName.ToLower())
					{
						state = checkFields(iFields, fields);
						if (state > 0)
						{
							if (state == 1 || rcn == string.Empty)
							{
								idInc = state;
								rcn = curIndex;
							}
						}
					}
				}
			}
			return rcn;
		}
		//Use this to fetch a specific connection string key
		private string GetUser()
		{
			return getConnKey(new string[] { "user id", "uid", "user" });
		}
		//
		public string getConnKey(string key)
		{
			return getConnKey(new string[] { key });
		}
		//
		public string getConnKey(string[] keys)
		{
			System.Data.Common.DbConnectionStringBuilder builder = new System.Data.Common.DbConnectionStringBuilder();
			builder.ConnectionString = ConnectionData;
			foreach (string key in builder.Keys)
			{
				foreach (string nkey in keys)
					if (key.ToLower() == nkey.ToLower())
						return (string)builder[key];
			}

			return string.Empty;
		}
		//Metadata get: Table Schema
		public DataTable GetSchema(string tableName, bool index)
		{
			DataTable DBSchema = new DataTable();
			try
			{
				if (!Connected()) dbConnect();
				// The owner prefix and brackets are stripped because both the restrictions and the
				// INFORMATION_SCHEMA query match the bare name.
				tableName = FixUpTable(tableName);
				string indexName = index ? "IndexColumns" : "Columns";

				string[] restrictions = GetRestrictions(ref indexName, tableName);
				if (restrictions.Length > 0)
					DBSchema = dbConnection.GetSchema(indexName, restrictions);
				//If nothing came back above, then try again using INFORMATION_SCHEMA.
				if (DBSchema == null || DBSchema.Rows == null || DBSchema.Rows.Count == 0)
				{ 
					if (DBSchema == null)
						DBSchema = new DataTable();
					SqlStmt sSql = new SqlStmt(this);
					try
					{
						// Fallback for when the schema collection returns nothing. Single quotes
						// are doubled so the table name stays inside the string literal.
						sSql.DoSQLnr(string.Format("SELECT * FROM INFORMATION_SCHEMA.{0} WHERE TABLE_NAME='{1}'", index ? "INDEXES" : "COLUMNS", tableName.Replace("'", "''")));
						DBSchema.BeginLoadData();
						try
						{
							DBSchema.Load(sSql.Reader);
						}
						finally
						{
							DBSchema.EndLoadData();
						}
					}
					catch { }
					finally
					{
						sSql.Close();
						sSql = null;
					}
				}
				//Last ditch attempt for indexes, try adding the owner name to the index request.
				if (index && DBSchema.Rows.Count == 0)
				{
					if (restrictions.Length > 1)
					{
						string owner = GetOwner(tableName);
						if (owner.Length > 0)
						{
							// Puts the owner in the slot before the table name, for when the table
							// name alone matched no index rows.
							restrictions[restrictions.Length - 2] = owner;
							DBSchema = dbConnection.GetSchema("Indexes", restrictions);
						}
					}
				}

				//Output around not ordered.  If possible!
				try
				{
					// Sorting by INDEX_NAME keeps each index's columns together, which checkIndex
					// relies on to split rows into indexes.
					if (DBSchema.Columns.Contains("ORDINAL_POSITION"))
					{
						if (index)
							DBSchema.DefaultView.Sort = "INDEX_NAME,ORDINAL_POSITION";
						else
							DBSchema.DefaultView.Sort = "ORDINAL_POSITION";
						DBSchema = DBSchema.DefaultView.ToTable();
					}
				}
				catch { }
			}
			catch(Exception ex)
			{
				if (Mess != null) {
                    if (ex.InnerException != null)
                        Mess.Flush("FieldList: {0} Inner Excp: {1}", ex.Message, ex.InnerException.Message);
                    else
					    Mess.Flush("FieldList: {0}", ex.Message);
                }
				// Any failure yields an empty table, so callers never get null.
				DBSchema = new DataTable();
			}
			return DBSchema;
		}

		//Metadata get: Field List
		public Dictionary<string, string> TableLayout(string Table)
		{
			Dictionary<string, string> response = new Dictionary<string, string>();
		    DataTable tTable = GetSchema(Table,false);
			try
			{
                // A repeated column name makes Add throw, and the catch then returns the columns
                // collected so far.
                foreach (DataRow tRow in tTable.Rows)
                    response.Add(tRow["COLUMN_NAME"].ToString().ToLower(), tRow["DATA_TYPE"].ToString().ToLower()); 
			}
			catch { }
			return response;
		}

		//Metadata get: Field List
		public string[] FieldList(string Table)
		{
			List<string> response = new List<string>();
			DataTable tTable = GetSchema(Table, false);
			try
			{
				foreach (DataRow tRow in tTable.Rows)
					response.Add(tRow["COLUMN_NAME"].ToString().ToLower());
			}
			catch { }
			return response.ToArray();
		}

		//Check if a Field exists
		public bool FieldExist(string Table, string Field)
		{
			bool match = false;
			DataTable tTable = GetSchema(Table, false);
			foreach (DataRow tRow in tTable.Rows)
			{
				if (tRow.sfetch("COLUMN_NAME").ToLower() == Field.ToLower())
				{
					match = true;
					break;
				}
			}

			return match;
		}

		#endregion

		#region Connection String support

		//Get the connection string from the application's configuration file.
		private string GetConnectionString()
		{
			return GetConnectionString(string.Empty);
		}

		//Get the connection string from the application's configuration file.
		private string GetConnectionString(string ConnectName)
		{
			if (ConnectName == string.Empty) ConnectName = "connectionString"; //default name, asking for a blank ConnectName indicates 'Default'
			ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[ConnectName];
			if (settings == null)
			{
				try
				{
					Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

					for (int i = 0; i < config.ConnectionStrings.ConnectionStrings.Count; i++)
					{
						// Falls back to the first entry whose name contains ConnectName, so "conn"
						// could pick an entry named "myconnStr".
						if (config.ConnectionStrings.ConnectionStrings[i].Name.Contains(ConnectName))
						{
							settings = config.ConnectionStrings.ConnectionStrings[i];
							break;
						}
					}
				}
				catch { }

				if (settings == null)
				{
					try
					{
						for (int i = 0; i < ConfigurationManager.ConnectionStrings.Count; i++)
						{
							if (ConfigurationManager.ConnectionStrings[i].Name.Contains(ConnectName))
							{
								settings = ConfigurationManager.ConnectionStrings[i];
								break;
							}
						}
					}
					catch { }
				}
			}
			if (settings != null)
				return settings.ConnectionString;
			else
				return string.Empty;
		}

		#endregion

		//Constructor
		public SqlConn(OdbcConnection cDb)
		{
			connDb = cDb;
		}
	}
}
