/*
 * Runs administrative tasks against one SQL Server database described by an
 * ApplicationDatabaseInformation: connection tests, listing, creating, backing up, restoring,
 * renaming, dropping, sizing and shrinking. Most operations share one connection cached in
 * dbConnection. CreateConnection hands that connection back while the connection string stays the
 * same and replaces it when the string changes. Many methods close and forget the cached
 * connection first and then open a fresh one, because opening an already open connection throws.
 * Server discovery goes through ODBC in odbc32.dll and needs no instance, and Dispose closes
 * whatever connection is still cached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System.Reflection;
using System.Runtime.InteropServices;


namespace Drarador.ApplicationCenter.Database.MsSql
{
	/// <summary>
	/// 用于执行数据库MS SQL Server操作的处理程序
	/// </summary>
	public sealed class MsSqlHandler : IDisposable
	{
		static Drarador.Logging.ILogger logger = Drarador.Logging.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // ODBC定义，用于枚举网络上的服务器
		private const int SQL_NEED_DATA = 99;
		/// <summary>
		/// These are ODBC return codes. SQLBrowseConnect reports SQL_NEED_DATA when more connection
		/// attributes are wanted, which is the expected answer when only a driver is named, so
		/// GetAvailableServers accepts both.
		/// </summary>
		private const int SQL_SUCCESS = 0;

		
		//取必须的接口指针。
		[DllImport("odbc32.dll", SetLastError = true)]
		static extern short SQLAllocConnect(int hEnv, ref int phdbc);

		[DllImport("odbc32.dll", SetLastError = true)]
		static extern short SQLAllocEnv(ref int phenv);

		[DllImport("odbc32.dll", SetLastError = true)]
		static extern short SQLBrowseConnect(int hdbc, string inConnectionString, 
			short stringLength1, StringBuilder outConnectionString, short stringlength2,
			ref short stringLength2hPtr);

		[DllImport("odbc32.dll", SetLastError = true)]
		static extern short SQLDisconnect(int hdbc);

		[DllImport("odbc32.dll", SetLastError = true)]
		static extern short SQLFreeEnv(int henv);

		[DllImport("odbc32.dll", SetLastError = true)]
		static extern short SQLFreeConnect(int hdbc);

        
        // 当前正使用的连接的应用程序信息
        private ApplicationDatabaseInformation databaseInformation;

        // 连接超时时间，单位毫秒
        private int connectionTimeout;

        // 创建数据库需要的属性
        private DatabaseCreationProperties creationProperties;

		/// <summary>
		/// 创建处理程序的新实例
		/// </summary>
		/// <param name="globalSettings"></param>
		/// <param name="databaseInformation">数据库信息</param>
        public MsSqlHandler(GlobalSettings globalSettings, ApplicationDatabaseInformation databaseInformation)
		{
            // The handler keeps a reference to this information object, and ReadDatabaseSize
            // writes file sizes back into it.
            this.databaseInformation = databaseInformation;
			creationProperties = new DatabaseCreationProperties();
            // CreateDatabase builds its SQL from DatabaseName, not from this Name.
            creationProperties.Name = databaseInformation.Database;
            connectionTimeout = globalSettings.DatabaseConnectionTimeout;

            // This folder is Backup's fallback when the requested target is not on a fixed drive;
            // the default applies when the settings leave it null.
            backupRootDirectory = globalSettings.BackupRootDirectory ?? ApplicationEnvironment.DefaultBackupRootDirectory;
		}

		/// <summary>
		/// 取得数据库服务器名称
		/// </summary>
		public string ServerName
		{
            get { return databaseInformation.Server; }
		}

		/// <summary>
		/// 取得数据库名称
		/// </summary>
		public string DatabaseName
		{
            get { return databaseInformation.Database; }
		}

		/// <summary>
		/// 取得帐号名
		/// </summary>
		public string UserName
		{
            get { return databaseInformation.User; }
		}

		/// <summary>
		/// 取得密码
		/// </summary>
		public string Password
        {
			get 
			{
                // 内部测试用本地数据库使用内部统一的配置密码
                if (string.Equals(ServerName, @"(local)\INFOSERIES", StringComparison.InvariantCultureIgnoreCase))
                {
                    return "PLACEHOLDER_PASSWORD";
                }
                // Every connection string built by GetConnectionString carries this value, so a
                // change here affects all connections.
                return databaseInformation.Password;
			}
        }

		/// <summary>
		/// 取得或设置连接超时时间
		/// </summary>
		public int ConnectionTimeout
		{
			get 
			{
			    // Non-positive stored values fall back to 300. The result goes into the Connection
			    // Timeout keyword and, through CreateConnection, into each command's
			    // CommandTimeout, both counted in seconds by SqlClient; with the field at 0, both
			    // become 300 seconds.
			    if (connectionTimeout > 0)
				{
					return connectionTimeout;
				}
				return 300;
			}
			set
			{
				connectionTimeout = value;
			}
		}

		/// <summary>
		/// 数据库创建属性设置
		/// </summary>
		public DatabaseCreationProperties CreationProperties
		{
			get { return creationProperties; }
			set { creationProperties = value; }
		}

		/// <summary>
		/// 取得数据库系统文件夹？
		/// </summary>
		/// <returns></returns>
		public string GetMasterDatabaseFolder()
		{
			// Returns the folder holding master's data file, read from sysdatabases on a
			// connection without an initial catalog; CreateDatabase and Restore use it as their
			// default location.
			string retval = string.Empty;
			IDbConnection connection = CreateConnection(false);
			IDbCommand command = connection.CreateCommand();
			if (connection.State == ConnectionState.Closed)
			{
				connection.Open();
			}
			// USE master changes the current database of the cached connection, and the change
			// stays in effect for later commands on that open connection.
			command.CommandText = "USE master";
			command.CommandTimeout = commandTimeout;
			command.ExecuteNonQuery();
			command.CommandText =
				"SELECT filename FROM sysdatabases WHERE name = 'master'";
			IDataReader dataReader = command.ExecuteReader();
			if (dataReader.Read())
			{
				retval = Path.GetDirectoryName(
					dataReader.GetString(0));
			}
			dataReader.Close();

			// No row, or an empty path, leaves retval empty, and the method throws instead of
			// returning an empty folder.
			if (retval.Length == 0)
			{
				throw new Exception("master database not found");
			}
			return retval;
		}

		/// <summary>
		/// 测试是否能连接
		/// </summary>
		/// <returns>true 或 false</returns>
		public bool TryConnect()
		{
			// Dropping the cached connection first matters: if an open connection with the same
			// string were cached, CreateConnection would return it, Open would throw, and the test
			// would report a false failure.
			EnsureCloseConnection();
			try
			{
				// A 5-second connect and command timeout keeps the probe short. Any exception
				// while opening, such as a timeout or bad credentials, yields false.
				IDbConnection conn = CreateConnection(false, 5);
				conn.Open();
				return true;
			}
			catch
			{
				return false;
			}
			finally
			{
				// The probe connection is closed and forgotten, so later calls build connections
				// with the normal timeout.
				EnsureCloseConnection();
			}
		}

		/// <summary>
		/// 取得数据库实例中可以连接的数据库集合
		/// </summary>
		/// <returns>字符串型数组</returns>
		public string[] GetDatabases()
		{
			// Runs sp_databases on a server-level connection and collects the DATABASE_NAME
			// column; the connection stays open in the cache afterwards. An empty result gives an
			// empty array, not null.
			IDbConnection conn = CreateConnection(false);
			ArrayList arrayList = new ArrayList();
			IDataReader dataReader = null;
			try
			{
				if (conn.State == ConnectionState.Closed)
				{
					conn.Open();
				}
				IDbCommand cmd = conn.CreateCommand();
				cmd.CommandTimeout = commandTimeout;
				cmd.CommandText = "sp_databases";
				dataReader = cmd.ExecuteReader();
				while (dataReader.Read())
				{
					string databaseName =
						dataReader.GetString(dataReader.GetOrdinal("DATABASE_NAME"));
					arrayList.Add(databaseName);
				}
				dataReader.Close();
			}
			finally
			{
				// This close covers an exception thrown while reading rows.
				if (dataReader != null) dataReader.Close();
			}
			string[] databases = new string[arrayList.Count];
			arrayList.CopyTo(databases);
			return databases;
		}

		// 用于性能优化的，复用数据库连接的代码
		string connectionString;
		/// <summary>
		/// dbConnection was built from connectionString, and commandTimeout holds the timeout given
		/// when it was built. EnsureCloseConnection resets all three together; several methods
		/// below null only dbConnection, which is enough to force a new connection.
		/// </summary>
		IDbConnection dbConnection;
		int commandTimeout = 0;
		private IDbConnection CreateConnection(bool includeDatabase)
		{
			// ConnectionTimeout is always positive, so the zero and negative branches of
			// GetConnectionString are not reached from here.
			return CreateConnection(includeDatabase, ConnectionTimeout);
		}

		/// <summary>
		/// 以指定的超时时间创建连接
		/// </summary>
		/// <param name="includeDatabase">包含数据库</param>
		/// <param name="timeout">超时时间</param>
		/// <returns>数据库连接对象</returns>
		private IDbConnection CreateConnection(bool includeDatabase, int timeout)
		{
			string sConnection = GetConnectionString(includeDatabase, timeout);
			// When the string matches and an object is cached, the existing connection is returned
			// as it is, open or closed, so callers check State before opening.
			if (connectionString == sConnection && dbConnection != null)
			{
				return dbConnection;
			}
			connectionString = sConnection;
			if (dbConnection != null)
			{
				if (dbConnection.State == ConnectionState.Open)
				{
					dbConnection.Close();
				}
				dbConnection.Dispose();
			}

			// A new SqlConnection starts closed, and callers open it.
			dbConnection = new SqlConnection(sConnection);
			// Commands on this connection use the same number as their CommandTimeout; for
			// example, TryConnect's 5 also gives a 5-second command timeout.
			commandTimeout = timeout;
			return dbConnection;
		}

		private void EnsureCloseConnection()
		{
			if (dbConnection != null)
			{
				if (dbConnection.State == ConnectionState.Open)
				{
					dbConnection.Close();
				}
				dbConnection.Dispose();

				dbConnection = null;
				connectionString = null;
				commandTimeout = 0;
			}
		}

		/// <summary>
		/// Creates the database with explicit data and log files. If no data location is set, both
		/// files go to master's folder. If a data location is set, LogLocation must be set too,
		/// because combining a null folder throws and surfaces as a DatabaseCreatingException.
		/// </summary>
		public void CreateDatabase()
		{
			IDbConnection connection = null;
			IDbCommand command = null;
			try
			{
				string sql = string.Empty;
				if (string.IsNullOrEmpty(CreationProperties.DatabaseLocation))
				{
					CreationProperties.DatabaseLocation = GetMasterDatabaseFolder();
					CreationProperties.LogLocation = CreationProperties.DatabaseLocation;
				}

				string dataFileDir = CreationProperties.DatabaseLocation;
				string logFileDir = CreationProperties.LogLocation;
				string database = DatabaseName;
				string dataFile = System.IO.Path.Combine(dataFileDir, DatabaseName + ".mdf");
				string logName = DatabaseName + "_log";
				string logFile = System.IO.Path.Combine(logFileDir, DatabaseName + "_log.ldf");
				
				// For name Shop and folder D:\Data, the full text becomes CREATE DATABASE [Shop]
				// ON (NAME=[Shop], FILENAME='D:\Data\Shop.mdf') LOG ON ( NAME=[Shop_log],
				// FILENAME='D:\Data\Shop_log.ldf'). Names double ']' inside brackets, and paths
				// double single quotes inside literals.
				sql = sql + "ON (NAME=[" + database.Replace("]", "]]") + "], ";
				sql = sql + "FILENAME='" + dataFile.Replace("'", "''") + "') ";
				sql = sql + "LOG ON ( NAME=["+ logName.Replace("]", "]]") + "], ";
				sql = sql + "FILENAME='" + logFile.Replace("'", "''") + "')";

				connection = CreateConnection(false);
				if (connection.State == ConnectionState.Closed)
				{
					connection.Open();
				}
				command = connection.CreateCommand();
				command.CommandTimeout = commandTimeout;
				command.CommandText = "CREATE DATABASE [" + DatabaseName.Replace("]", "]]") + "] " + sql;
				command.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				// Any failure, including one from GetMasterDatabaseFolder or from opening the
				// connection, surfaces as DatabaseCreatingException with the original as the inner
				// exception; the connection stays cached.
				throw new DatabaseCreatingException(ex.Message, ex);
			}
			finally
			{
				if (command!=null) command.Dispose();
			}
		}

		/// <summary>
		/// 带有数据库选择说明、超时时间的连接字符串
		/// </summary>
		/// <param name="includeDatabase">true 或 false</param>
		/// <param name="timeout">超时时间</param>
		/// <returns>描述连接属性的字符串</returns>
		public string GetConnectionString(bool includeDatabase, int timeout)
		{
			// Builds the Server pair, an optional Initial Catalog pair, and the User id and
			// Password pairs. A positive timeout is written as given, zero is replaced by
			// ConnectionTimeout, and a negative value leaves the keyword out.
			StringBuilder sb = new StringBuilder();
			// Values are quoted where needed, so a ';' or '=' in them adds no key.
			DbConnectionStringBuilder.AppendKeyValuePair(sb, "Server", ServerName);
			if (includeDatabase)
			{
				DbConnectionStringBuilder.AppendKeyValuePair(sb, "Initial Catalog", DatabaseName);
			}
			DbConnectionStringBuilder.AppendKeyValuePair(sb, "User id", UserName);
			DbConnectionStringBuilder.AppendKeyValuePair(sb, "Password", Password);
			if (timeout > 0)
			{
				sb.Append(";Connection Timeout=").Append(timeout);
			}
			else if (timeout == 0)
			{
				sb.Append(";Connection Timeout=").Append(ConnectionTimeout);
			}
			return sb.ToString();
		}

		/// <summary>
		/// 取得网络中可用 Sql Server 列表
		/// </summary>
		/// <returns>返回系统服务器列表</returns>
		public static string[] GetAvailableServers()
		{
            // Needs no instance: it asks the ODBC driver manager to browse with only the SQL
            // Server driver named, and the driver answers with the servers it can see. The list
            // starts as an empty array, so a failed browse still returns a usable result.
            string[] serverList = new string[0];

			short result;
			int henv = 0;
			int hdbc = 0;

			//取得环境句柄。
			SQLAllocEnv(ref henv);
			//取得连接句柄。
			SQLAllocConnect(henv, ref hdbc);

			string connectionIn = "DRIVER=SQL Server";
			StringBuilder connectionOut = new StringBuilder(10000);
			short cbConnectionOut = 0;
			// Only the browse result decides whether the output is parsed; the handles are freed
			// below whatever it returns.
			result = SQLBrowseConnect(hdbc, connectionIn, (short)connectionIn.Length, 
				connectionOut, (short)(connectionOut.Capacity + 1), ref cbConnectionOut);

			if (result == SQL_SUCCESS || result == SQL_NEED_DATA)
			{
                if (connectionOut.Length > 8)
                {
                    string connectionOutStr = connectionOut.ToString();
                    // The list is taken between the first '{' and the next '}', then split at
                    // commas, so output containing Server={A,B} gives A and B. Output too short to
                    // pass the length check, or a missing closing brace, leaves the list empty.
                    int startIndex = connectionOutStr.IndexOf("{") + 1;
                    int numberOfCharactersToRetrieve = connectionOutStr.IndexOf('}', startIndex + 1) - startIndex;
                    if (numberOfCharactersToRetrieve > 0)
                    {
                        connectionOutStr = connectionOutStr.Substring(startIndex, numberOfCharactersToRetrieve);
                        serverList = connectionOutStr.Split(',');
                    }
                }
            
			}
			// Handles are released in reverse order of allocation, whether or not browsing
			// succeeded.
			SQLDisconnect(hdbc);
			SQLFreeConnect(hdbc);
			SQLFreeEnv(henv);

			// 特殊规定： 如果安装了微软的MSDE , 则微软的MSDE服务器“(local)\服务名称”总是排在最前
			if (ApplicationEnvironment.IsMsdeInstalled)
			{
				List<string> serverList2 = new List<string>();
				serverList2.Add(ApplicationCenterProperties.Current.GetMsdeDatabaseServer());
				serverList2.AddRange(serverList);
				serverList = serverList2.ToArray();
			}
			return serverList;
		}

		

		/// <summary>
		/// Writes a full backup of dbName to a .bak file, verifies it, and returns the file's full
		/// path. A target on a drive that is not fixed is replaced by backupRootDirectory when that
		/// folder is on a fixed drive; otherwise an ArgumentException is thrown. Paths without a
		/// volume separator, such as UNC shares, already throw in GetDriveInfo, before any fallback
		/// is tried.
		/// </summary>
		public string Backup(string dbName, string targetDirectory)
		{
            DriveInfo drive = GetDriveInfo(targetDirectory); 
            if (drive.DriveType != DriveType.Fixed)
            {
                DriveInfo drive2 = GetDriveInfo(this.backupRootDirectory);
                if (drive2.DriveType != DriveType.Fixed)
                {
                    throw new ArgumentException(string.Format("备份目标目录“{0}”不在本地驱动器上，不能执行数据库备份。", targetDirectory));
                }
                logger.Info(string.Format("由于备份目标必须为本地驱动器，将备份路径“{0}”调整为“{1}”", targetDirectory, backupRootDirectory));
                targetDirectory = backupRootDirectory;
            }
            
			if (!Directory.Exists(targetDirectory))
			{
				Directory.CreateDirectory(targetDirectory);
			}

		    int version = ReadDatabaseVersion();

			// The file name is the database name, then _db_, then a twelve-digit minute stamp and
			// .bak. WITH INIT overwrites existing backup sets, so two backups within the same
			// minute leave only the later one.
			string file = Path.Combine(targetDirectory, dbName + "_db_" + DateTimeUtility.Now.ToString("yyyyMMddHHmm") + ".bak");

		    string backupCommand;
		    string verifyOnlyCommand;
		    string quotedName = dbName == null ? null : dbName.Replace("]", "]]");
		    string quotedFile = file.Replace("'", "''");

		    // Versions up to 2000, and 0 when ReadDatabaseVersion cannot tell, use the forms
		    // without CHECKSUM; later versions write page checksums and check them during
		    // verification.
		    if (version <= 2000)
            {
                backupCommand = string.Format("BACKUP DATABASE [{0}] TO DISK = N'{1}' WITH INIT", quotedName, quotedFile);
                verifyOnlyCommand = string.Format("RESTORE VERIFYONLY FROM DISK = N'{0}'", quotedFile);
            }
            else
            {
                backupCommand = string.Format("BACKUP DATABASE [{0}] TO DISK = N'{1}' WITH CHECKSUM, INIT", quotedName, quotedFile);
                verifyOnlyCommand = string.Format("RESTORE VERIFYONLY FROM DISK = N'{0}' WITH CHECKSUM", quotedFile);
            }

			ExecuteSQLCommand(backupCommand);
			// Verification runs only after the backup succeeds. If either command fails,
			// ExecuteSQLCommand throws and no path is returned.
			ExecuteSQLCommand(verifyOnlyCommand);
			return file;
		}

        /// <summary>
        /// 数据库备份目标目录无法为网络路径，这里指定备份文件的本地根目录
        /// </summary>
        private string backupRootDirectory;
		
        /// <summary>
		/// 尝试获取指定目录的磁盘信息
		/// </summary>
		/// <param name="path">目录路径</param>
		/// <returns>目录所在磁盘信息</returns>
		private static DriveInfo GetDriveInfo(string path)
		{
            // Only roots holding the volume separator pass, taken up to and including it: for
            // C:\Backup the root C:\ gives C:, and on Unix /backup gives /. UNC roots and
            // relative paths have none and throw.
            string drivePath = Path.GetPathRoot(path);
            if (drivePath == null)
            {
                throw new ArgumentException(string.Format("Invalid Path: {0}", path), "path");
            }
            int index = drivePath.IndexOf(Path.VolumeSeparatorChar);
            if (index <= -1)
            {
                throw new ArgumentException(string.Format("Invalid Path: {0}", path), "path");
            }
            return new DriveInfo(drivePath.Substring(0, index + 1));
		}

		/// <summary>
		/// 检查数据库是否存在
		/// </summary>
		/// <param name="name">检查的数据库名</param>
		/// <returns></returns>
		public bool Exist(string name)
		{
			// Compares case-insensitively against the names from GetDatabases, so shop matches
			// Shop.
			string[] dbNameList = GetDatabases();
			foreach (string dbName in dbNameList)
			{
				if (string.Compare(dbName, name, true) == 0)
					return true;
			}			
			return false;
		}

		/// <summary>
		/// Runs one statement on the cached connection, opening it if it is closed and leaving it
		/// open for reuse. Exceptions pass through unchanged, so callers can inspect SqlException
		/// numbers, as Drop does.
		/// </summary>
		public void ExecuteSQLCommand(string sql, bool includeDatabase)
		{
			IDbConnection connection = CreateConnection(includeDatabase);
			if (connection.State == ConnectionState.Closed)
			{
				connection.Open();
			}
			IDbCommand command = connection.CreateCommand();
			command.CommandText = sql;
			command.CommandTimeout = commandTimeout;
			command.ExecuteNonQuery();
			command.Dispose();
		}

		/// <summary>
		/// Always connects with the database as the initial catalog. Every failure is rethrown as a
		/// plain Exception with the same message and the original inside, so callers never see a
		/// SqlException type from this overload.
		/// </summary>
		public void ExecuteSQLCommand(string sql)
		{
			IDbConnection connection = CreateConnection(true);
			try
			{
				if (connection.State == ConnectionState.Closed)
				{
					connection.Open();
				}
				IDbCommand command = connection.CreateCommand();
				command.CommandText = sql;
				command.CommandTimeout = commandTimeout;
				command.ExecuteNonQuery();
				command.Dispose();
			}
			catch (Exception ex)
			{
                throw new Exception(ex.Message, ex);
			}
		}

		/// <summary>
		/// 需要时创建数据库，否则进行连接测试
		/// </summary>
		public void Install()
		{
            // The Creation flag decides what happens: either the database is created, with
            // failures raised as DatabaseCreatingException, or the code only checks that the
            // server accepts a connection.
            if (databaseInformation.Creation)
			{
				CreateDatabase();
				return;
			}
            
            if (!TryConnect())
            {
                throw new DatabaseException(string.Format("无法连接数据库服务器{0}。", ServerName));
            }
		}

		/// <summary>
		/// Ends every session on the application's database, then drops the database if it still
		/// exists.
		/// </summary>
		public void Drop(string backupDirectory)
		{
			if (string.IsNullOrEmpty(databaseInformation.Database))
			{
				throw new ArgumentNullException("数据库名称不能为空");
			}

			// Closing the cached connection first keeps this handler's own connection out of the
			// sessions holding the database; the batches below then run on a new server-level
			// connection.
			if (dbConnection != null)
			{
				if (dbConnection.State == ConnectionState.Open)
				{
					dbConnection.Close();
				}
				dbConnection.Dispose();
				dbConnection = null;
			}
			// Builds one string of KILL statements, one for each session in sysprocesses whose
			// dbid is this database's, separated by carriage returns, and runs it with EXEC. With
			// no sessions, only a blank string is executed.
			string cmdText = string.Format(@"DECLARE @d varchar(8000)
SET @d = ' '
SELECT @d = @d + 'KILL ' +
CAST(spid AS varchar) + char(13) FROM master..sysprocesses WHERE dbid = db_id('{0}')
EXEC(@d)", databaseInformation.Database.Replace("'", "''"));

			try
			{
				ExecuteSQLCommand(cmdText, false);
			}
			catch (SqlException ex)
			{
				// Error 6107 from this batch is tolerated, and any other SQL error propagates; the
				// drop runs in both cases.
				if (ex.Number != 6107)
				{
					throw;
				}
			}
			
			// The existence check makes dropping an absent database a no-op. The name is escaped
			// once as a string literal and once as a bracketed identifier.
			cmdText = string.Format(@"IF EXISTS(SELECT 1 FROM master..sysdatabases WHERE name='{0}')
DROP DATABASE [{1}]"
, databaseInformation.Database.Replace("'", "''"), databaseInformation.Database.Replace("]", "]]"));
			ExecuteSQLCommand(cmdText, false);
		} // EndMethod: Drop()

		/// <summary>
		/// Restores a backup file as databaseName, moving every file inside it to target, where an
		/// empty target means master's folder. The new file names come from databaseName, not from
		/// the names stored in the backup.
		/// </summary>
		public void Restore(string databaseName, string file, string target)
		{
			if (string.IsNullOrEmpty(target))
			{
				target = GetMasterDatabaseFolder();
			}
			if (!Directory.Exists(target))
			{
				Directory.CreateDirectory(target);
			}

			if (dbConnection != null)
			{
				if (dbConnection.State == ConnectionState.Open)
				{
					dbConnection.Close();
				}
				dbConnection.Dispose();
				dbConnection = null;
			}

			StringBuilder moveStatement = new StringBuilder();

			IDbConnection conn = CreateConnection(false);
			IDbCommand cmd = conn.CreateCommand();
		    cmd.CommandTimeout = commandTimeout;
			try
			{
				// Opened without a state check, which works because the cached connection was
				// dropped above and CreateConnection returned a new, closed one.
				conn.Open();
				// FILELISTONLY lists the logical files in the backup; rows of type D become .mdf
				// and all others .ldf. For example, logical files Shop and Shop_log restored as
				// New into D:\Data give MOVE 'Shop' TO 'D:\Data\New.mdf', MOVE 'Shop_log' TO
				// 'D:\Data\New.ldf'.
				cmd.CommandText = string.Format("RESTORE FILELISTONLY FROM DISK='{0}'", file == null ? null : file.Replace("'", "''"));
				using (IDataReader dataReader = cmd.ExecuteReader())
				{
					bool nextFlag = false;
					while (dataReader.Read())
					{
						string logicalName = dataReader.GetString(dataReader.GetOrdinal("LogicalName"));
						string type = dataReader.GetString(dataReader.GetOrdinal("Type"));
						string fileExtension = (type == "D") ? "mdf" : "ldf";

						if (nextFlag)
						{
							moveStatement.Append(", ");
						}
						moveStatement.Append("\n\t");
						moveStatement.AppendFormat("MOVE '{0}' TO '{1}\\{2}.{3}'",
												   logicalName.Replace("'", "''"), target.Replace("'", "''"),
												   databaseName == null ? null : databaseName.Replace("'", "''"), fileExtension);
						nextFlag = true;
					}
					dataReader.Close();
				}
			}
			finally
			{
				// The connection is closed but still cached, so the restore below reuses this
				// object and reopens it.
				conn.Close();
			}

			string cmdText = string.Format(@"RESTORE DATABASE [{0}] 
   FROM DISK='{1}'
   WITH {2}", databaseName == null ? null : databaseName.Replace("]", "]]"), file == null ? null : file.Replace("'", "''"), moveStatement.ToString());
			ExecuteSQLCommand(cmdText, false);
		}

		/// <summary>
		/// Renames through sp_renamedb on a server-level connection. Null names throw before
		/// anything runs, and both names are escaped as string literals.
		/// </summary>
		public void Rename(string dbName, string newName)
		{
			ArgumentValidation.CheckForNullReference(dbName, "dbName");
			ArgumentValidation.CheckForNullReference(newName, "newName");

			if (dbConnection != null)
			{
				if (dbConnection.State == ConnectionState.Open)
				{
					dbConnection.Close();
				}
				dbConnection.Dispose();
				dbConnection = null;
			}

			string cmd = string.Format("sp_renamedb @dbname='{0}', @newname='{1}'", dbName.Replace("'", "''"), newName.Replace("'", "''"));
			ExecuteSQLCommand(cmd, false);
		}

        /// <summary>
        /// Reads sysfiles of the application's database and stores the byte totals in
        /// databaseInformation: files ending in .mdf count as data, and every other file counts as
        /// log. Sizes come in 8 KB pages and are widened to long before multiplying; for example,
        /// 128 pages gives 128 × 8 × 1024 = 1,048,576 bytes.
        /// </summary>
        public void ReadDatabaseSize()
        {
            if (dbConnection != null)
            {
                if (dbConnection.State == ConnectionState.Open)
                {
                    dbConnection.Close();
                }
                dbConnection.Dispose();
                dbConnection = null;
            }

            // The initial catalog is needed here because sysfiles is read from the current
            // database.
            IDbConnection conn = CreateConnection(true);
            IDbCommand cmd = conn.CreateCommand();
            cmd.CommandTimeout = commandTimeout;
            try
            {
                conn.Open();
                cmd.CommandText = "select filename, size from sysfiles";
                using (IDataReader dataReader = cmd.ExecuteReader())
                {
                    long logSize = 0L;
                    long dataSize = 0L;
                    while (dataReader.Read())
                    {
                        string path = dataReader.GetString(dataReader.GetOrdinal("filename"));
                        long size = dataReader.GetInt32(dataReader.GetOrdinal("size"));
                        if (path != null && path.Trim().EndsWith(".mdf", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // 8KB
                            dataSize += (size * 8 * 1024);
                        }
                        else
                        {
                            // 8KB
                            logSize += (size * 8 * 1024);
                        }
                    }
                    databaseInformation.LogFileSize = logSize;
                    databaseInformation.DataFileSize = dataSize;
                    dataReader.Close();
                }
            }
            finally
            {
                conn.Close();
            }
        }

        public int ReadDatabaseVersion()
        {
            if (dbConnection != null)
            {
                if (dbConnection.State == ConnectionState.Open)
                {
                    dbConnection.Close();
                }
                dbConnection.Dispose();
                dbConnection = null;
            }

            IDbConnection conn = CreateConnection(false);
            IDbCommand cmd = conn.CreateCommand();
            cmd.CommandTimeout = commandTimeout;
            try
            {
                conn.Open();
                cmd.CommandText = "select @@version";
                using (IDataReader dataReader = cmd.ExecuteReader())
                {
                    if (dataReader.Read())
                    {
                        string version = dataReader.GetString(0);
                        if (version != null && version.Length >= 25)
                        {
                            version = version.TrimStart().Replace("  ", " ").Substring(21, 4)         /* e.g. 2000,2005,2008,..*/;
                            return int.Parse(version);
                        }
                    }
                    dataReader.Close();
                }
            }
            finally
            {
                conn.Close();
            }
            return 0;
        }

		/// <summary>
		/// The version is read first, on its own connection, because it decides which shrink
		/// statements run.
		/// </summary>
		public void ShrinkDatabaseSize(bool truncateLog)
		{
		    // SQL SERVER 版本
		    // 8.0: SQL Server 2000
		    // 9.0: SQL Server 2005
		    // 10.0 SQL Server 2008
		    int version = ReadDatabaseVersion();
            
            if (dbConnection != null)
            {
                if (dbConnection.State == ConnectionState.Open)
                {
                    dbConnection.Close();
                }
                dbConnection.Dispose();
                dbConnection = null;
            }

            IDbConnection conn = CreateConnection(false);
            IDbCommand cmd = conn.CreateCommand();
            cmd.CommandTimeout = commandTimeout;
            // The name is used only in bracketed identifiers, so ']' is doubled.
            string quotedName = databaseInformation.Database == null ? null : databaseInformation.Database.Replace("]", "]]");
            try
            {
                conn.Open();
                if (truncateLog)
                {
                    // From 2008 on, the log is emptied by switching to SIMPLE recovery around the
                    // shrink and then to FULL, so the database ends in FULL recovery even if it
                    // was SIMPLE before. Older versions, and the unknown version 0, use the NO_LOG
                    // statements instead.
                    if (version >= 2008)
                    {
                        cmd.CommandText = string.Format(@"ALTER DATABASE [{0}] SET RECOVERY SIMPLE;
DBCC SHRINKDATABASE([{0}]);
ALTER DATABASE [{0}] SET RECOVERY FULL;", quotedName);
                    }
                    else
                    {
                        cmd.CommandText = string.Format(@"DUMP TRANSACTION [{0}] WITH NO_LOG;
BACKUP LOG [{0}] WITH NO_LOG;
DBCC SHRINKDATABASE([{0}]);", quotedName);
                    }

                }
                else
                {
                    // Without log truncation, only the shrink runs.
                    cmd.CommandText = string.Format("DBCC SHRINKDATABASE([{0}]);", quotedName);
                }
                cmd.ExecuteNonQuery();
                
            }
            finally
            {
                conn.Close();
            }
		}

		public void Dispose()
		{
			// Closes and releases any cached connection; a second call does nothing because the
			// field has been nulled.
			GC.SuppressFinalize(this);
			if (dbConnection != null)
			{
				if (dbConnection.State == ConnectionState.Open)
				{
					dbConnection.Close();
				}
				dbConnection.Dispose();
				dbConnection = null;
			}
		}
	}
}
