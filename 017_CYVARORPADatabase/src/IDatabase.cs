using System.Data;
using System.Data.Common;

namespace CYVARO.RPA.Database
{
    /// <summary>
    /// Shared contract for the database back ends. Connection settings arrive as JSON and are
    /// deserialized into DbServerConnStr.
    /// </summary>
    public interface IDatabase
    {
        /// <summary>
        /// 测试连接
        /// </summary>
        bool TestConnection(string dbConnectStr);

        /// <summary>
        /// 创建连接
        /// </summary>
        string CreateDbConnection(string dbConnectStr);

        /// <summary>
        /// 执行非查询sql任务
        /// </summary>
        int ExecuteSql(string sqlString, params object[] cmdParams);

        /// <summary>
        /// 批量执行非查询sql任务
        /// </summary>
        int BatchExecuteSql(string sqlString, string paras);

        /// <summary>
        /// 执行查询语句
        /// </summary>
        object GetSingle(string sqlString, params object[] cmdParams);

        /// <summary>
        /// 执行一个查询语句。
        /// </summary>
        /// <param name="sqlString">执行的命令文本</param>
        /// <param name="cmdParams">执行命令所需的sql语句对应参数</param>
        DbDataReader ExecuteReader(string sqlString, params object[] cmdParams);

        /// <summary>
        /// 执行查询返回dataset
        /// </summary>
        DataSet Query(string sqlString, params object[] cmdParams);

        /// <summary>
        /// 关闭连接
        /// </summary>
        bool CloseConntection();
    }
    /// <summary>
    /// The numeric values are explicit, so reordering the members does not change stored or
    /// serialized values.
    /// </summary>
    public enum EmDbType
    {
        MYSQL = 0,
        SQLSERVER = 1,
        ORACLA = 2,
        PGSQL = 3,
        SQLITE = 4,
        ACCESS = 5,
        DB2 = 6
    }
}
