/*
 * Holds the settings MsSqlHandler uses when creating a database: a name plus the folders for the
 * data file and the log file. Each property reads or writes its backing field with no checks.
 */
namespace Drarador.ApplicationCenter.Database.MsSql
{
	/// <summary>
	/// 创建数据库
	/// </summary>
	public sealed class DatabaseCreationProperties
	{
		private string name;
		/// <summary>
		/// 数据库名称
		/// </summary>
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		private string databaseLocation;
		/// <summary>
		/// 数据文件存放位置
		/// </summary>
		public string DatabaseLocation
		{
			get { return databaseLocation; }
			set { databaseLocation = value; }
		}

		private string logLocation;
		/// <summary>
		/// 日志文件存放位置
		/// </summary>
		public string LogLocation
		{
			get { return logLocation; }
			set { logLocation = value; }
		}
	}
}
