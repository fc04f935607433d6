namespace CYVARO.RPA.Database
{
    /// <summary>
    /// Target type for the JSON connection settings. The SQL Server path uses DataSource, Port,
    /// DbName, UserName and Pwd, while the SQLite path uses Filepath and Pwd.
    /// </summary>
    class DbServerConnStr
    {
        /// <summary>
        /// 地址
        /// </summary>
        public string DataSource { get; set; }
        /// <summary>
        /// 数据库名称
        /// </summary>
        public string DbName { get; set; }
        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        public string Pwd { get; set; }

        /// <summary>
        /// 编码格式
        /// </summary>
        public string Charset { get; set; }

        /// <summary>
        /// 端口号
        /// </summary>
        public string Port { get; set; }

        /// <summary>
        /// 连接数据库的SID，ORACLE连接时需要的配置
        /// </summary>
        public string Sid { get; set; }

        /// <summary>
        /// 文件地址
        /// </summary>
        public string Filepath { get; set; }
    }
}
