namespace Drarador.ApplicationCenter
{
    /// <summary>
    /// 定义整个系统使用的常量。
    /// </summary>
    public static partial class Constant
    {
        /// <summary>
        /// 版本号。
        /// </summary>
        public const string VERSION = "2.5";

        /// <summary>
        /// 发行商范围标识。
        /// </summary>
        public const string PUBLISHER_ID = "Alrolor";

        /// <summary>
        /// 发行商全称。
        /// </summary>
        public const string PUBLISHER_FULL_NAME = "上海观辰软件技术有限公司";

        /// <summary>
        /// 发行商网站。
        /// </summary>
        public const string PUBLISHER_WEBSITE = "www.valvovio.example";

        /// <summary>
        /// 后台服务名称后缀。前缀为配置文件指定的前缀。
        /// </summary>
        public const string SERVICE_SUFFIX_NAME = "_InfoSeries_ApplicationCenter_2_5";

        /// <summary>
        /// 后台服务显示名称。
        /// </summary>
        public const string SERVICE_DISPLAY_NAME = "应用管理中心后台服务 2.5";

        /// <summary>
        /// 后台服务描述。
        /// </summary>
        public const string SERVICE_DESCRIPTION = "与应用管理中心配合使用，用于存取应用信息、定时备份数据、定期执行计划任务。";

        /// <summary>
        /// 应用管理中心工具显示名称。
        /// </summary>
        public const string TOOL_DISPLAY_NAME = "应用管理中心";

        /// <summary>
        /// 发布包安装卸载程序显示名称。
        /// </summary>
        public const string PUBLISHING_DISPLAY_NAME = "观辰应用设计包2.5";

        /// <summary>
        /// 应用在 InetPub\wwwroot 之下的文件夹的名字。
        /// </summary>
        public const string APPLICATIONS_DIRECTORY_NAME = "Alrolor InfoSeries 2.5";

        /// <summary>
        /// 运行时链接库更新服务器地址。
        /// </summary>
        public const string RUNTIME_LIBRARIES_UPDATE_URL = "http://update.valvovio.example/runtime-libraries/v2.5/";
    }
}
