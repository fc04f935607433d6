/*
 * Implements IDatabase for MySQL, with each object holding one MySqlConnection in a field.
 * TestConnection and CreateDbConnection read a JSON text into DbServerConnStr and build a MySQL
 * connection string from its server, port, database, user and password. CreateDbConnection leaves
 * the connection open and returns a new GUID text, which DbHelper uses as the cache key. The query
 * and execute methods bind values by position to the @names that ExtractParam finds in the SQL,
 * set up the command through PrepareCommand, reopen the connection if it is not open, and run the
 * command. BatchExecuteSql runs one SQL text once per parameter set inside one transaction.
 */
using CYVARO.RPA.WinAutomation.CommonUtility;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;

namespace CYVARO.RPA.Database
{
    public class DbMySQL : IDatabase
    {
        /// <summary>
        /// Assigned by TestConnection and CreateDbConnection, each of which replaces any earlier
        /// connection object. Every other method reads this field, so one of those two must run
        /// first or the field is null.
        /// </summary>
        private MySqlConnection myConnection;
        /// <summary>
        /// 测试连接
        /// </summary>
        /// <param name="dbConnectStr"></param>
        /// <returns></returns>
        public bool TestConnection(string dbConnectStr)
        {
            bool isOpen = false;
            // dbConnectStr is JSON, not a connection string. Its fields are placed into the
            // Server, Port, Database, Uid and Pwd keys exactly as given.
            DbServerConnStr connectObj = JsonHelper.JsonDesByNewtonJson<DbServerConnStr>(dbConnectStr);
            string connectionString = string.Format("Server={0};Port={1};Database={2};Uid={3};Pwd={4};", connectObj.DataSource, connectObj.Port, connectObj.DbName, connectObj.UserName, connectObj.Pwd);
            myConnection = new MySqlConnection(connectionString);
            try
            {
                myConnection.Open();
                isOpen = true;
            }
            catch (Exception)
            {
                // A failure is not reported as false. The exception is rethrown after finally
                // closes the connection, so the method either returns true or throws.
                isOpen = false;
                throw;
            }
            finally
            {
                // Runs on both paths, so a test never leaves this connection open.
                myConnection.Close();
            }
            return isOpen;
        }

        /// <summary>
        /// 关闭连接
        /// </summary>
        /// <returns></returns>
        public bool CloseConntection()
        {
            try
            {
                // Returns true whenever a connection object exists, whether or not it was open,
                // and false when none was ever created. The object stays in the field, and a later
                // call reopens it through the state checks.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return false;
        }

        /// <summary>
        /// 创建数据库连接
        /// </summary>
        /// <param name="dbConnectStr"></param>
        /// <returns></returns>
        public string CreateDbConnection(string dbConnectStr)
        {
            string connectionID = string.Empty;
            try
            {
                DbServerConnStr connectObj = JsonHelper.JsonDesByNewtonJson<DbServerConnStr>(dbConnectStr);
                string connectionString = string.Format("Server={0};Port={1};Database={2};Uid={3};Pwd={4};", connectObj.DataSource, connectObj.Port, connectObj.DbName, connectObj.UserName, connectObj.Pwd);
                myConnection = new MySqlConnection(connectionString);
                //检查连接状态
                if (myConnection.State != ConnectionState.Open)
                {
                    myConnection.Open();
                }
                // The ID is a random GUID that has no link to the server. DbHelper uses it as its
                // dictionary key.
                connectionID = Guid.NewGuid().ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return connectionID;
        }

        /// <summary>
        /// 执行查询SQL语句，返回DataReader
        /// </summary>
        /// <param name="sqlString"></param>
        /// <param name="cmdParams"></param>
        /// <returns></returns>
        public DbDataReader ExecuteReader(string sqlString, params object[] cmdParams)
        {
            using (MySqlCommand cmd = new MySqlCommand())
            {
                try
                {
                    // Values bind by position to the @names found in the SQL text, so the count of
                    // values must equal the count of @name occurrences. A name repeated in the SQL
                    // counts twice, and each occurrence needs a value in the same order; the first
                    // value of a repeated name is the one bound.
                    if (cmdParams.Length > 0)
                    {
                        MySqlParameter[] parameters = new MySqlParameter[cmdParams.Length];
                        int it = 0;
                        var sqlParams = ExtractParam(sqlString);
                        // Example: "WHERE a=@a AND b=@b" with a single value throws here before
                        // anything is sent to the server.
                        if (sqlParams.Count != cmdParams.Length)
                        {
                            throw new Exception("SQL语句参数错误");
                        }
                        foreach (object param in cmdParams)
                        {
                            parameters[it] = new MySqlParameter(sqlParams[it], param);
                            it++;
                        }
                        PrepareCommand(cmd, myConnection, null, sqlString, parameters);
                    }
                    else
                    {
                        cmd.Connection = myConnection;
                        cmd.CommandText = sqlString;
                    }
                    // Reopens the connection when it was closed earlier, for example by
                    // TestConnection or by a reader that was disposed.
                    if (myConnection.State != ConnectionState.Open)
                    {
                        myConnection.Open();
                    }
                    // CommandBehavior.CloseConnection closes myConnection when the caller disposes
                    // the reader. The next call then reopens it through the state check.
                    MySqlDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                    if (cmdParams.Length > 0)
                    {
                        cmd.Parameters.Clear();
                    }
                    return reader;
                }
                catch (MySqlException e)
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// 执行SQL语句，返回影响的记录数
        /// </summary>
        /// <param name="sqlString"></param>
        /// <param name="cmdParams"></param>
        /// <returns></returns>
        public int ExecuteSql(string sqlString, params object[] cmdParams)
        {
            using (MySqlCommand cmd = new MySqlCommand())
            {
                try
                {
                    if (cmdParams.Length > 0)
                    {
                        MySqlParameter[] parameters = new MySqlParameter[cmdParams.Length];
                        int it = 0;
                        var sqlParams = ExtractParam(sqlString);
                        if (sqlParams.Count != cmdParams.Length)
                        {
                            throw new Exception("SQL语句参数错误");
                        }
                        foreach (object param in cmdParams)
                        {
                            parameters[it] = new MySqlParameter(sqlParams[it], param);
                            it++;
                        }
                        PrepareCommand(cmd, myConnection, null, sqlString, parameters);
                    }
                    else
                    {
                        cmd.Connection = myConnection;
                        cmd.CommandText = sqlString;
                    }
                    if (myConnection.State != ConnectionState.Open)
                    {
                        myConnection.Open();
                    }
                    // The return value is the affected-row count that MySQL reports for the
                    // statement.
                    int val = cmd.ExecuteNonQuery();
                    if (cmdParams.Length > 0)
                    {
                        cmd.Parameters.Clear();
                    }
                    return val;
                }
                catch (MySqlException e)
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// 执行查询的第一行第一列
        /// </summary>
        /// <param name="sqlString"></param>
        /// <param name="cmdParams"></param>
        /// <returns></returns>
        public object GetSingle(string sqlString, params object[] cmdParams)
        {
            using (MySqlCommand cmd = new MySqlCommand())
            {
                try
                {
                    if (cmdParams.Length > 0)
                    {
                        MySqlParameter[] parameters = new MySqlParameter[cmdParams.Length];
                        int it = 0;
                        var sqlParams = ExtractParam(sqlString);
                        if (sqlParams.Count != cmdParams.Length)
                        {
                            throw new Exception("SQL语句参数错误");
                        }
                        foreach (object param in cmdParams)
                        {
                            parameters[it] = new MySqlParameter(sqlParams[it], param);
                            it++;
                        }
                        PrepareCommand(cmd, myConnection, null, sqlString, parameters);
                    }
                    else
                    {
                        cmd.Connection = myConnection;
                        cmd.CommandText = sqlString;
                    }
                    if (myConnection.State != ConnectionState.Open)
                    {
                        myConnection.Open();
                    }
                    // ExecuteScalar returns the first column of the first row.
                    object obj = cmd.ExecuteScalar();
                    if (cmdParams.Length > 0)
                    {
                        cmd.Parameters.Clear();
                    }
                    // A missing row (null) and an SQL NULL (DBNull) both come back as null, so the
                    // caller cannot tell them apart.
                    if ((Object.Equals(obj, null)) || (Object.Equals(obj, System.DBNull.Value)))
                    {
                        return null;
                    }
                    else
                    {
                        return obj;
                    }
                }
                catch (MySqlException e)
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// 查询方法
        /// </summary>
        /// <param name="sqlString"></param>
        /// <param name="cmdParams"></param>
        /// <returns></returns>
        public DataSet Query(string sqlString, params object[] cmdParams)
        {
            using (MySqlCommand cmd = new MySqlCommand())
            {
                MySqlDataAdapter command;
                // With values, the adapter wraps the prepared command. Without values, it is built
                // from the SQL text and the connection, and cmd stays empty.
                if (cmdParams.Length > 0)
                {
                    MySqlParameter[] parameters = new MySqlParameter[cmdParams.Length];
                    int it = 0;
                    var sqlParams = ExtractParam(sqlString);
                    if (sqlParams.Count != cmdParams.Length)
                    {
                        throw new Exception("SQL语句参数错误");
                    }
                    foreach (object param in cmdParams)
                    {
                        parameters[it] = new MySqlParameter(sqlParams[it], param);
                        it++;
                    }
                    PrepareCommand(cmd, myConnection, null, sqlString, parameters);
                    command = new MySqlDataAdapter(cmd);
                }
                else
                {
                    command = new MySqlDataAdapter(sqlString, myConnection);
                }
                using (command)
                {
                    DataSet ds = new DataSet();
                    try
                    {
                        // DbDataAdapter.Fill opens and then closes a connection it finds closed.
                        // Opening it here first makes the connection stay open after Fill.
                        if (myConnection.State != ConnectionState.Open)
                        {
                            myConnection.Open();
                        }
                        // The first result set becomes the table named "ds", and any further
                        // result sets get numbered names. DbHelper reads only Tables[0].
                        command.Fill(ds, "ds");
                        cmd.Parameters.Clear();
                    }
                    catch (System.Data.SqlClient.SqlException ex)
                    {
                        throw ex;
                    }
                    return ds;
                }
            }
        }

        /// <summary>
        /// 从带@参数的SQL中提取参数名称
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        private List<string> ExtractParam(string sql)
        {
            List<string> list = new List<string>();      //用于保存提取结果
            // \w+ stops at the first non-word character, so "@id," yields "@id". Matches keep
            // their order in the text, each occurrence counts, and an @word inside a quoted
            // literal counts too. Example: "a=@a OR b=@a" gives [@a, @a].
            var matchResult = Regex.Matches(sql, @"@\w+");     //通过正则表达式提取@xxx的内容

            foreach (var item in matchResult)      //将结果保存到list中
            {
                list.Add(item.ToString());
            }
            return list;
        }

        /// <summary>
        /// 对支持事务的参数进行赋值
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="conn"></param>
        /// <param name="trans"></param>
        /// <param name="cmdText"></param>
        /// <param name="cmdParms"></param>
        private static void PrepareCommand(MySqlCommand cmd, MySqlConnection conn, MySqlTransaction trans, string cmdText, MySqlParameter[] cmdParms)
        {
            cmd.Connection = conn;
            cmd.CommandText = cmdText;
            // When trans is null, any Transaction already set on cmd is left as it is, which
            // BatchExecuteSql relies on.
            if (trans != null) // 判断是否需要事务处理
            {
                cmd.Transaction = trans;
            }
            cmd.CommandType = CommandType.Text;
            if (cmdParms != null)
            {
                foreach (MySqlParameter parameter in cmdParms)
                {
                    // A null input value is sent as DBNull.Value, that is, SQL NULL. Example: the
                    // batch row [null, 1] binds NULL to the first name.
                    if ((parameter.Direction == ParameterDirection.InputOutput || parameter.Direction == ParameterDirection.Input) &&
                        (parameter.Value == null))
                    {
                        parameter.Value = DBNull.Value;
                    }
                    // A name used twice in the SQL is one MySQL parameter: the collection takes
                    // each name once, so the first value is bound to every use.
                    if (cmd.Parameters.Contains(parameter.ParameterName))
                    {
                        continue;
                    }
                    cmd.Parameters.Add(parameter);
                }
            }
        }

        /// <summary>
        /// 批量执行SQL
        /// </summary>
        /// <param name="sqlString"></param>
        /// <param name="paras"></param>
        /// <returns></returns>
        public int BatchExecuteSql(string sqlString, string paras)
        {
            List<object[]> parasArrayList = new List<object[]>();
            try
            {
                // Example: [[1,"a"],[2,"b"]] runs the SQL twice. Elements keep Json.NET's default
                // types, so integers arrive as Int64. Any parse failure is replaced by the
                // parameter-error message.
                parasArrayList = JsonHelper.JsonDesByNewtonJson <List<object[]>>(paras);
            }
            catch (Exception)
            {
                throw new Exception("SQL语句参数错误");
            }
            int iCount = 0;
            using (MySqlCommand cmd = new MySqlCommand())
            {
                try
                {
                    // An empty list runs the SQL once, with no parameters and no transaction.
                    if (parasArrayList.Count > 0)
                    {
                        //开启事务之前必须已经打开连接，否则会引发异常
                        if (myConnection.State != ConnectionState.Open)
                        {
                            myConnection.Open();
                        }
                        // One transaction covers every row. Either all the statements commit, or a
                        // failing row rolls back the earlier ones and the exception is rethrown.
                        MySqlTransaction sqlTrans = myConnection.BeginTransaction();
                        try
                        {
                            //将连接做为事务执行的连接
                            cmd.Transaction = sqlTrans;
                            for (int i = 0; i < parasArrayList.Count; i++)
                            {
                                object[] cmdParams = parasArrayList[i];
                                MySqlParameter[] parameters = new MySqlParameter[cmdParams.Length];
                                int it = 0;
                                // Each row is checked against the @name count, so one row with the
                                // wrong number of values fails the whole batch.
                                var sqlParams = ExtractParam(sqlString);
                                if (sqlParams.Count != cmdParams.Length)
                                {
                                    throw new Exception("SQL语句参数错误");
                                }
                                foreach (object param in cmdParams)
                                {
                                    parameters[it] = new MySqlParameter(sqlParams[it], param);
                                    it++;
                                }
                                // The null transaction argument leaves the cmd.Transaction set
                                // above unchanged, so every row runs inside sqlTrans.
                                PrepareCommand(cmd, myConnection, null, sqlString, parameters);
                                if (myConnection.State != ConnectionState.Open)
                                {
                                    myConnection.Open();
                                }
                                // Affected counts add up across rows. Example: two single-row
                                // inserts return 2.
                                iCount += cmd.ExecuteNonQuery();
                                // Needed because PrepareCommand skips names already in the
                                // collection. Without clearing, every later row would reuse the
                                // first row's values.
                                cmd.Parameters.Clear();
                            }
                            //提交事务
                            sqlTrans.Commit();
                        }
                        catch (Exception ex)           //尝试事务，如果失败就回滚
                        {
                            // The error is logged before the rollback, and then the same exception
                            // goes to the caller.
                            NLogger.Default.Error("MySQL Exception:" + ex.Message);
                            sqlTrans.Rollback();
                            throw ex;
                        }
                    }
                    else
                    {
                        // The empty-list path runs the SQL once with no bound values, so SQL that
                        // still contains @names fails at the server.
                        cmd.Connection = myConnection;
                        cmd.CommandText = sqlString;
                        if (myConnection.State != ConnectionState.Open)
                        {
                            myConnection.Open();
                        }
                        iCount += cmd.ExecuteNonQuery();
                    }
                    return iCount;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
    }
}
