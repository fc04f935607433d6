using System.Data.Common;
using System.Data;

namespace CYVARO.RPA.Plugin.Database
{
    /// <summary>
    /// Contract each database backend implements so workflows stay independent of the provider;
    /// connection lifecycle is explicit, since CreateDbConnection returns an error message string
    /// rather than throwing, and CloseConntection reports success as bool. The interface fixes no
    /// rule for calls made before a connection exists, and ExecuteReader hands back a live reader,
    /// so its connection must stay open until that reader is consumed.
    /// </summary>
    public interface IDatabase
    {
        /// <summary>
        /// 验证数据库连接串是否有效
        /// </summary>
        /// <param name="dbConnectStr">连接串</param>
        bool TestConnection(string dbConnectStr);
        /// <summary>
        /// 创建数据库连接
        /// </summary>
        /// <param name="dbConnectStr">连接串</param>
        /// <returns>错误信息</returns>
        string CreateDbConnection(string dbConnectStr);
        /// <summary>
        /// 执行增、删、改SQL语句
        /// </summary>
        /// <param name="sqlString">SQL语句</param>
        /// <param name="cmdParams">参数</param>
        int ExecuteSql(string sqlString, params object[] cmdParams);
        /// <summary>
        /// 批量执行SQL语句
        /// </summary>
        /// <param name="sqlString">SQL语句</param>
        /// <param name="paras">参数内容</param>
        int BatchExecuteSql(string sqlString, string paras);
        /// <summary>
        /// 执行查询语句，返回单值
        /// </summary>
        /// <param name="sqlString">SQL语句</param>
        /// <param name="cmdParams">参数</param>
        object GetSingle(string sqlString, params object[] cmdParams);
        /// <summary>
        /// 执行查询语句，返回 DataReader
        /// </summary>
        /// <param name="sqlString">SQL语句</param>
        /// <param name="cmdParams">参数</param>
        DbDataReader ExecuteReader(string sqlString, params object[] cmdParams);
        /// <summary>
        /// 查询语句，返回DataSet
        /// </summary>
        /// <param name="sqlString">SQL语句</param>
        /// <param name="cmdParams">参数</param>
        DataSet Query(string sqlString, params object[] cmdParams);
        /// <summary>
        /// 关闭数据库连接
        /// </summary>
        bool CloseConntection();
    }
}
