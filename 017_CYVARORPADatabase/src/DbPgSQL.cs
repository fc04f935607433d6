/*
 * Runs SQL against a PostgreSQL database through Npgsql, mirroring the Oracle class method for
 * method and keeping one NpgsqlConnection per instance. CreateDbConnection or TestConnection
 * deserializes a JSON description into a key=value connection string and stores the connection.
 * Every execute method then reuses that connection and opens it on demand. Arguments are bound
 * positionally to the '@name' placeholders ExtractParam finds in the SQL, and BatchExecuteSql
 * repeats one statement per argument row inside a transaction.
 */
using CYVARO.RPA.WinAutomation.CommonUtility;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;

namespace CYVARO.RPA.Database
{
    /// <summary>
    /// PostgreSQL数据库操作
    /// </summary>
    class DbPgSQL : IDatabase
    {
        #region 成员变量

        /// <summary>
        /// Shared by all methods of the instance. It is replaced by TestConnection and
        /// CreateDbConnection, and reopened by the execute methods whenever it is not open.
        /// </summary>
        private NpgsqlConnection myConnection;
        #endregion

        #region interface成员

        #region 实现接口IDatabase
        /// <summary>
        /// Returns true when the described server accepts a connection. An open failure propagates
        /// as the exception instead of a false result, and the connection is closed in either case.
        /// </summary>
        public bool TestConnection(string dbConnectStr)
        {
            bool result = false;
            DbServerConnStr ds = ((DbServerConnStr)JsonHelper.JsonDesByNewtonJson<DbServerConnStr>(dbConnectStr));
            // DbName fills Database here, where the Oracle class uses Sid. For example, host pg1,
            // port 5432, database app gives 'Server = pg1;Port=5432;Database=app;...'.
            string connstr = string.Format("Server = {0};Port={1};Database={2};User Id = {3};Password = {4};", ds.DataSource, ds.Port, ds.DbName, ds.UserName , ds.Pwd);
            myConnection = new NpgsqlConnection(connstr);

            try
            {
                myConnection.Open();
                result = true;
            }
            catch (Exception)
            {
                result = false;
                throw;
            }
            finally
            {
                // Closing in finally keeps the tested connection from staying open after success
                // or failure.
                myConnection.Close();
            }
            return result;
        }
        /// <summary>
        /// 关闭数据库连接
        /// </summary>
        /// <returns></returns>
        public bool CloseConntection()
        {
            try
            {
                // A connection object that exists counts as success even if it was never open. The
                // result is false only before any connection has been built.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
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
        /// 创建链接
        /// </summary>
        /// <param name="dbConnectStr">链接字符串</param>
        /// <returns></returns>
        public string CreateDbConnection(string dbConnectStr)
        {
            string connectiongId = string.Empty;
            try
            {

                DbServerConnStr ds = ((DbServerConnStr)JsonHelper.JsonDesByNewtonJson<DbServerConnStr>(dbConnectStr));
                string connstr = string.Format("Server = {0};Port={1};Database={2};User Id = {3};Password = {4};", ds.DataSource, ds.Port, ds.DbName, ds.UserName , ds.Pwd);
                // From here on, every execute method uses this connection.
                myConnection = new NpgsqlConnection(connstr);
                if (myConnection.State != ConnectionState.Open)
                {
                    myConnection.Open();
                }
                // A new random identifier on each call. This class keeps no map from it to the
                // connection.
                connectiongId = Guid.NewGuid().ToString();
            }
            catch (Exception e)
            {
                throw e;
            }
            return connectiongId;
        }

        /// <summary>
        /// 获取指定SQL语句的DataReader对象
        /// </summary>
        /// <param name="sqlString">查询的SQL语句</param>
        /// <param name="cmdParams">执行SQL语句所需要的参数值，参数必须以它们在SQL语句中的顺序为准</param>
        /// <returns></returns>
        public DbDataReader ExecuteReader(string sqlString, params object[] cmdParams)
        {
            using (NpgsqlCommand cmd = new NpgsqlCommand())
            {
                try
                {
                    if (cmdParams.Length > 0)
                    {
                        NpgsqlParameter[] sqlParams = new NpgsqlParameter[cmdParams.Length];
                        int idx = 0;

                        // The count of '@name' occurrences must equal the number of arguments.
                        // Otherwise the exception below is thrown before anything runs.
                        List<string> paramNameList = ExtractParam(sqlString);
                        if (paramNameList.Count != cmdParams.Length)
                        {
                            throw new Exception("SQL语句参数错误");
                        }
                        foreach (var param in cmdParams)
                        {
                            // The i-th argument goes to the i-th placeholder in text order. For
                            // example, 'where a=@a and b=@b' with (1, 2) sets @a to 1 and @b to 2.
                            sqlParams[idx] = new NpgsqlParameter(paramNameList[idx], param);
                            idx++;
                        }
                        PrepareCommand(cmd, myConnection, null, sqlString, sqlParams);
                    }
                    else
                    {
                        cmd.Connection = myConnection;
                        cmd.CommandText = sqlString;
                    }

                    // Reopens the connection when an earlier reader has closed it.
                    if (myConnection.State != ConnectionState.Open)
                    {
                        myConnection.Open();
                    }
                    // With CloseConnection, closing the returned reader also closes myConnection,
                    // so it stays open only while the caller reads.
                    NpgsqlDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                    if (cmdParams.Length > 0)
                    {
                        cmd.Parameters.Clear();
                    }
                    return reader;
                }
                catch (NpgsqlException ex)
                {
                    throw ex;
                }
            }
        }
        /// <summary>
        /// 对数据库执行增删改操作，返回受影响的行数。
        /// </summary>
        /// <param name="sqlString">要执行的增删改的SQL语句</param>
        /// <param name="cmdParams">执行增删改语句所需要的参数，参数必须以它们在SQL语句中的顺序为准</param>
        /// <returns></returns>
        public int ExecuteSql(string sqlString, params object[] cmdParams)
        {
            using (NpgsqlCommand cmd = new NpgsqlCommand())
            {
                try
                {
                    if (cmdParams.Length > 0)
                    {
                        NpgsqlParameter[] sqlParams = new NpgsqlParameter[cmdParams.Length];
                        int idx = 0;
                        List<string> paramNameList = ExtractParam(sqlString);
                        if (paramNameList.Count != cmdParams.Length)
                        {
                            throw new Exception("SQL语句参数错误");
                        }

                        foreach (var param in cmdParams)
                        {
                            sqlParams[idx] = new NpgsqlParameter(paramNameList[idx], param);
                            idx++;
                        }

                        PrepareCommand(cmd, myConnection, null, sqlString, sqlParams);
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
                    // The provider's affected-row count is returned unchanged to the caller.
                    int queryResult = cmd.ExecuteNonQuery();
                    if (cmdParams.Length > 0)
                    {
                        cmd.Parameters.Clear();
                    }
                    return queryResult;
                }
                catch (NpgsqlException ex)
                {
                    throw ex;
                }
            }
        }
        /// <summary>
        /// 返回查询结果的第一行第一列
        /// </summary>
        /// <param name="sqlString">SQL语句</param>
        /// <param name="cmdParams">执行SQL语句所需要的参数</param>
        /// <returns></returns>
        public object GetSingle(string sqlString, params object[] cmdParams)
        {
            using (NpgsqlCommand cmd = new NpgsqlCommand())
            {
                try
                {
                    if (cmdParams.Length > 0)
                    {
                        NpgsqlParameter[] sqlParams = new NpgsqlParameter[cmdParams.Length];
                        int idx = 0;
                        List<string> paramNameList = ExtractParam(sqlString);
                        if (paramNameList.Count != cmdParams.Length)
                        {
                            throw new Exception("SQL语句参数错误");
                        }

                        foreach (var param in cmdParams)
                        {
                            sqlParams[idx] = new NpgsqlParameter(paramNameList[idx], param);
                            idx++;
                        }

                        PrepareCommand(cmd, myConnection, null, sqlString, sqlParams);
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
                    // Only the first column of the first row is read, and the rest of the result
                    // is discarded.
                    object obj = cmd.ExecuteScalar();
                    if (cmdParams.Length > 0)
                    {
                        cmd.Parameters.Clear();
                    }
                    // No rows and a NULL first cell both map to null. For example, 'select max(x)
                    // from t' on an empty table returns null.
                    if ((Object.Equals(obj, null)) || (Object.Equals(obj, DBNull.Value)))
                    {
                        return null;
                    }
                    else
                    {
                        return obj;
                    }
                }
                catch (NpgsqlException ex)
                {
                    throw ex;
                }
            }
        }
        /// <summary>
        /// 返回Dataset
        /// </summary>
        /// <param name="sqlString">SQL语句</param>
        /// <param name="cmdParams">执行SQL语句所需要的参数值，参数必须以它们在SQL语句中的顺序为准</param>
        /// <returns></returns>
        public DataSet Query(string sqlString, params object[] cmdParams)
        {
            using (NpgsqlCommand cmd = new NpgsqlCommand())
            {
                NpgsqlDataAdapter da;
                if (cmdParams.Length > 0)
                {
                    NpgsqlParameter[] sqlParams = new NpgsqlParameter[cmdParams.Length];
                    int idx = 0;
                    List<string> paramNameList = ExtractParam(sqlString);
                    if (paramNameList.Count != cmdParams.Length)
                    {
                        throw new Exception("SQL语句参数错误");
                    }
                    foreach (var param in cmdParams)
                    {
                        sqlParams[idx] = new NpgsqlParameter(paramNameList[idx], param);
                        idx++;
                    }
                    PrepareCommand(cmd, myConnection, null, sqlString, sqlParams);
                    // The parameterized command feeds the adapter. Without arguments, the adapter
                    // creates its own command from the text and the connection.
                    da = new NpgsqlDataAdapter(cmd);
                }
                else
                {
                    da = new NpgsqlDataAdapter(sqlString, myConnection);
                }
                using (da)
                {
                    DataSet ds = new DataSet();
                    try
                    {
                        // Opening before Fill makes Fill leave the connection open afterwards
                        // rather than closing it again.
                        if (myConnection.State != ConnectionState.Open)
                        {
                            myConnection.Open();
                        }
                        // Rows go into a table named 'ds' inside the returned DataSet.
                        da.Fill(ds, "ds");
                        cmd.Parameters.Clear();
                    }
                    catch (NpgsqlException ex)
                    {
                        throw ex;
                    }
                    return ds;
                }
            }
        }
        #endregion

        #region 私有方式
        private List<string> ExtractParam(string sql)
        {
            List<string> param = new List<string>();
            MatchCollection paramsMatch = Regex.Matches(sql, @"@\w+");
            foreach (var paramm in paramsMatch)
            {
                param.Add(paramm.ToString());
            }
            return param;
        }
        /// <summary>
        /// 为给定的连接准备sql命令及其参数
        /// </summary>
        /// <param name="conn">一个现有的数据库连接</param>
        /// <param name="cmdText">存储过程名称或者sql命令语句</param>
        /// <param name="cmdParms">执行命令所用参数的集合</param>
        private static void PrepareCommand(NpgsqlCommand cmd, NpgsqlConnection conn, NpgsqlTransaction trans, string cmdText,
            NpgsqlParameter[] cmdParms)
        {
            cmd.Connection = conn;
            cmd.CommandText = cmdText;
            // A null transaction leaves any Transaction already set on the command in place.
            if (trans != null)
                cmd.Transaction = trans;
            cmd.CommandType = CommandType.Text;
            if (cmdParms != null)
            {
                foreach (NpgsqlParameter parm in cmdParms)
                {
                    // Arguments become parameters with the default Input direction, so a null
                    // argument is sent as DBNull.Value, that is, as SQL NULL.
                    if ((parm.Direction == ParameterDirection.InputOutput || parm.Direction == ParameterDirection.Input) && (parm.Value == null))
                    {
                        parm.Value = DBNull.Value;
                    }
                    cmd.Parameters.Add(parm);
                }
            }
        }
        public int BatchExecuteSql(string sqlString, string paras)
        {
            List<object[]> paramList = new List<object[]>();
            try
            {
                paramList = JsonHelper.JsonDesByNewtonJson<List<object[]>>(paras);
            }
            catch (Exception)
            {
                // Any deserialization error surfaces as the generic parameter-error message.
                throw new Exception("SQL语句参数错误");
            }
            int result = 0;
            using (NpgsqlCommand cmd = new NpgsqlCommand())
            {
                try
                {
                    if (paramList.Count > 0)
                    {
                        // The connection is opened here if needed, since a transaction requires
                        // an open connection.
                        if (myConnection.State != ConnectionState.Open)
                            myConnection.Open();
                        NpgsqlTransaction tran = myConnection.BeginTransaction();

                        try
                        {
                            // Set once for the whole loop. PrepareCommand receives null below and
                            // so keeps this transaction on the command.
                            cmd.Transaction = tran;
                            for (int x = 0; x < paramList.Count; x++)
                            {
                                var param = paramList[x];
                                NpgsqlParameter[] sqlParams = new NpgsqlParameter[param.Length];
                                int idx = 0;

                                List<string> paramNameList = ExtractParam(sqlString);
                                // A row whose length differs from the placeholder count aborts the
                                // batch, and the rows already run are rolled back.
                                if (paramNameList.Count != param.Length)
                                {
                                    throw new Exception("SQL语句参数错误");
                                }
                                foreach (var perParam in param)
                                {
                                    sqlParams[idx] = new NpgsqlParameter(paramNameList[idx], perParam);
                                    idx++;
                                }

                                PrepareCommand(cmd, myConnection, null, sqlString, sqlParams);
                                if (myConnection.State != ConnectionState.Open)
                                    myConnection.Open();
                                result += cmd.ExecuteNonQuery();
                                // The parameters are emptied so the next row can add its own
                                // parameters with the same names.
                                cmd.Parameters.Clear();
                            }
                            tran.Commit();
                        }
                        catch (Exception ex)
                        {
                            // Rolling back here makes the batch all or nothing before the
                            // exception is rethrown.
                            tran.Rollback();
                            throw ex;
                        }
                    }
                    else
                    {
                        // With an empty list the statement runs once, unparameterized and outside
                        // a transaction.
                        cmd.Connection = myConnection;
                        cmd.CommandText = sqlString;
                        if (myConnection.State != ConnectionState.Open)
                            myConnection.Open();
                        result = cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                return result;
            }
        }
        #endregion  
        #endregion
    }
}
