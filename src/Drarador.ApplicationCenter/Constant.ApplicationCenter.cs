namespace Drarador.ApplicationCenter
{
    /// <summary>
    /// 此处文件用于规定服务和数据库服务器相关常量的定义。
    /// </summary>
    public static partial class Constant
    {
        /// <summary>
        /// WWW 服务名称。
        /// </summary>
        public const string W3SVC_SERVICE_NAME = "W3SVC";

        /// <summary>
        /// SQL Server 服务名称。
        /// </summary>
        public const string MSSQL_SERVICE_NAME = "MSSQLSERVER";

        /// <summary>
        /// MSDE 服务名称前缀。
        /// </summary>
        public const string MSDE_SERVICE_NAME_PREFIX = "MSSQL$";

        /// <summary>
        /// 数据库服务器地址。
        /// </summary>
        public const string DATABASE_SERVER = "(local)";

        /// <summary>
        /// MSDE 数据库服务器地址前缀。
        /// </summary>
        public const string MSDE_DATABASE_SERVER_PREFIX = "(local)\\";

        /// <summary>
        /// MSDE 数据库服务器用户名。
        /// </summary>
        public const string MSDE_DATABASE_SERVER_SA = "sa";

        /// <summary>
        /// MSDE 旧密码。
        /// </summary>
        public const string MSDE_DATABASE_SERVER_SAPWD_OLD = "<MSDE_SA_PASSWORD_OLD>";

        /// <summary>
        /// MSDE 数据库服务器密码。
        /// </summary>
        public const string MSDE_DATABASE_SERVER_SAPWD = "<MSDE_SA_PASSWORD>";
    }
}
