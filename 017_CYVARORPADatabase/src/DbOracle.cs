/*
 * Runs SQL against an Oracle database for the IDatabase interface through one OracleConnection
 * that the instance keeps between calls. CreateDbConnection or TestConnection turns a JSON
 * connection description into that connection. ExecuteReader, ExecuteSql, GetSingle, Query and
 * BatchExecuteSql then reuse it, opening it first whenever it is not open. Positional argument
 * arrays are matched to the ':name' placeholders that ExtractParam finds in the SQL text, in order
 * of appearance, and PrepareCommand attaches them to the command. CloseConntection closes the
 * shared connection if it is open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.Odbc;
using System.Data.OracleClient;
using System.Text.RegularExpressions;
using CYVARO.RPA.WinAutomation.CommonUtility;

namespace CYVARO.RPA.Database
{
    /// <summary>
    /// oracle数据库操作
    /// </summary>
    class DbOracle : IDatabase
    {
        #region 成员变量

        /// <summary>
        /// The one connection shared by every call on this instance. TestConnection and
        /// CreateDbConnection replace it; the other methods reuse it and reopen it whenever they
        /// find it closed.
        /// </summary>
        private OracleConnection myConnection;
        #endregion

        #region interface成员

        #region 实现接口IDatabase
        /// <summary>
        /// Builds a connection from the JSON description, opens it and closes it again, returning
        /// true on success. A failure to open is rethrown to the caller rather than returned as
        /// false, and the shared field is left holding this closed connection.
        /// </summary>
        public bool TestConnection(string dbConnectStr)
        {
            bool result = false;
            // The JSON is mapped onto DbServerConnStr: DataSource becomes the HOST, Port the PORT,
            // Sid the SID, and UserName and Pwd the credentials.
            DbServerConnStr ds = ((DbServerConnStr)JsonHelper.JsonDesByNewtonJson<DbServerConnStr>(dbConnectStr));
            // A complete connect descriptor goes into Data Source. For example, host db1, port
            // 1521 and SID orcl give HOST = db1, PORT = 1521, SID = orcl, with User Id and
            // Password following the closing parenthesis.
            string connstr = string.Format(@"Data Source = (DESCRIPTION =(ADDRESS_LIST =
                                                                      (ADDRESS = (PROTOCOL = TCP)(HOST = {0})(PORT = {1}))
                                                                   )
                                                                    (CONNECT_DATA =
                                                                      (SID = {2})
                                                                      (SERVER = DEDICATED)
                                                                    )
                                                                  ); User Id = {3}; Password ={4}; ", ds.DataSource, ds.Port, ds.Sid, ds.UserName , ds.Pwd);
            myConnection = new OracleConnection(connstr);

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
                // This runs whether or not Open succeeded, so the test never leaves the connection
                // open.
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
                // Returns true whenever a connection object exists, even one that was already
                // closed. It returns false only when no connection has been created yet.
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

                // Uses the same descriptor layout as TestConnection, so any connection that passes
                // the test can be created here.
                DbServerConnStr ds = ((DbServerConnStr)JsonHelper.JsonDesByNewtonJson<DbServerConnStr>(dbConnectStr));
                string connstr = string.Format(@"Data Source = (DESCRIPTION =(ADDRESS_LIST =
                                                                      (ADDRESS = (PROTOCOL = TCP)(HOST = {0})(PORT = {1}))
                                                                   )
                                                                    (CONNECT_DATA =
                                                                      (SID = {2})
                                                                      (SERVER = DEDICATED)
                                                                    )
                                                                  ); User Id = {3}; Password ={4}; ", ds.DataSource, ds.Port, ds.Sid, ds.UserName , ds.Pwd);
                // Every later call on this instance acts on this new connection in place of any
                // earlier one.
                myConnection = new OracleConnection(connstr);
                if (myConnection.State != ConnectionState.Open)
                {
                    myConnection.Open();
                }
                // The GUID is only handed back to the caller. Nothing in this class stores it or
                // looks a connection up by it.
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
            using (OracleCommand cmd = new OracleCommand())
            {
                try
                {
                    if (cmdParams.Length > 0)
                    {
                        OracleParameter[] sqlParams = new OracleParameter[cmdParams.Length];
                        int idx = 0;

                        // Names come back in text order, each with its leading colon, and the i-th
                        // argument is bound to the i-th name. For example, 'where id=:id and
                        // nm=:nm' with (5, "x") binds :id to 5 and :nm to "x".
                        List<string> paramNameList = ExtractParam(sqlString);
                        // The number of ":name" occurrences must equal the number of values, or
                        // nothing is executed. For example, "where a=:id and b=:id" needs two
                        // values, not one.
                        if (paramNameList.Count != cmdParams.Length)
                        {
                            throw new Exception("SQL语句参数错误");
                        }
                        foreach (var param in cmdParams)
                        {
                            sqlParams[idx] = new OracleParameter(paramNameList[idx], param);
                            idx++;
                        }
                        // The transaction argument is null here, so the command runs outside any
                        // transaction.
                        PrepareCommand(cmd, myConnection, null, sqlString, sqlParams);
                    }
                    else
                    {
                        cmd.Connection = myConnection;
                        cmd.CommandText = sqlString;
                    }

                    // This is needed after an earlier ExecuteReader, whose reader closes the
                    // shared connection when the caller closes it.
                    if (myConnection.State != ConnectionState.Open)
                    {
                        myConnection.Open();
                    }
                    // CloseConnection ties the connection's lifetime to the reader. When the
                    // caller closes the reader, myConnection closes too, and the next call on this
                    // instance reopens it.
                    OracleDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                    if (cmdParams.Length > 0)
                    {
                        cmd.Parameters.Clear();
                    }
                    return reader;
                }
                catch (OracleException ex)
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
            using (OracleCommand cmd = new OracleCommand())
            {
                try
                {
                    if (cmdParams.Length > 0)
                    {
                        OracleParameter[] sqlParams = new OracleParameter[cmdParams.Length];
                        int idx = 0;
                        List<string> paramNameList = ExtractParam(sqlString);
                        if (paramNameList.Count != cmdParams.Length)
                        {
                            throw new Exception("SQL语句参数错误");
                        }
                        foreach (var param in cmdParams)
                        {
                            sqlParams[idx] = new OracleParameter(paramNameList[idx], param);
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
                    // Returns the row count the provider reports for the statement, for example 3
                    // for an UPDATE that changes three rows.
                    int queryResult = cmd.ExecuteNonQuery();
                    if (cmdParams.Length > 0)
                    {
                        cmd.Parameters.Clear();
                    }
                    return queryResult;
                }
                catch (OracleException ex)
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
            using (OracleCommand cmd = new OracleCommand())
            {
                try
                {
                    if (cmdParams.Length > 0)
                    {
                        OracleParameter[] sqlParams = new OracleParameter[cmdParams.Length];
                        int idx = 0;
                        List<string> paramNameList = ExtractParam(sqlString);
                        if (paramNameList.Count != cmdParams.Length)
                        {
                            throw new Exception("SQL语句参数错误");
                        }
                        foreach (var param in cmdParams)
                        {
                            sqlParams[idx] = new OracleParameter(paramNameList[idx], param);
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
                    // ExecuteScalar yields the first column of the first row and ignores
                    // everything else in the result.
                    object obj = cmd.ExecuteScalar();
                    if (cmdParams.Length > 0)
                    {
                        cmd.Parameters.Clear();
                    }
                    // Both a query with no rows and a SQL NULL in the first cell come back as
                    // null, so callers cannot tell these two cases apart.
                    if ((Object.Equals(obj, null)) || (Object.Equals(obj, DBNull.Value)))
                    {
                        return null;
                    }
                    else
                    {
                        return obj;
                    }
                }
                catch (OracleException ex)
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
            using (OracleCommand cmd = new OracleCommand())
            {
                OracleDataAdapter da;
                if (cmdParams.Length > 0)
                {
                    OracleParameter[] sqlParams = new OracleParameter[cmdParams.Length];
                    int idx = 0;
                    List<string> paramNameList = ExtractParam(sqlString);
                    if (paramNameList.Count != cmdParams.Length)
                    {
                        throw new Exception("SQL语句参数错误");
                    }
                    foreach (var param in cmdParams)
                    {
                        sqlParams[idx] = new OracleParameter(paramNameList[idx], param);
                        idx++;
                    }
                    PrepareCommand(cmd, myConnection, null, sqlString, sqlParams);
                    // The adapter runs the already parameterized command. Without arguments, the
                    // else branch lets the adapter build its own command from the text and the
                    // shared connection.
                    da = new OracleDataAdapter(cmd);
                }
                else
                {
                    da = new OracleDataAdapter(sqlString, myConnection);
                }
                using (da)
                {
                    DataSet ds = new DataSet();
                    try
                    {
                        // Fill finds the connection already open and leaves it open afterwards,
                        // instead of opening and closing it by itself.
                        if (myConnection.State != ConnectionState.Open)
                        {
                            myConnection.Open();
                        }
                        // The first result table in the returned DataSet is named 'ds'.
                        da.Fill(ds, "ds");
                        cmd.Parameters.Clear();
                    }
                    catch (OracleException ex)
                    {
                        throw ex;
                    }
                    return ds;
                }
            }
        }
        #endregion

        #region 私有方式
        /// <summary>
        /// Returns every bind name in order of appearance, colon included, with duplicates kept.
        /// For example, 'a=:x or b=:x' yields [':x', ':x'], which the callers then bind to two
        /// separate argument values.
        /// </summary>
        private List<string> ExtractParam(string sql)
        {
            List<string> param = new List<string>();
            // A colon right after a word character or another colon, as in 'HH24:MI:SS', is not
            // a bind.
            MatchCollection paramsMatch = Regex.Matches(sql, @"(?<![\w:]):\w+");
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
        private static void PrepareCommand(OracleCommand cmd, OracleConnection conn, OracleTransaction trans, string cmdText,
            OracleParameter[] cmdParms)
        {
            // A transaction is only assigned when one is passed, so a command whose Transaction
            // was set earlier keeps it.
            cmd.Connection = conn;
            cmd.CommandText = cmdText;
            if (trans != null)
                cmd.Transaction = trans;
            cmd.CommandType = CommandType.Text;
            if (cmdParms != null)
            {
                foreach (OracleParameter parm in cmdParms)
                {
                    // Parameters built from the argument arrays have the default Input direction,
                    // so every null argument is turned into DBNull.Value and sent as SQL NULL.
                    if ((parm.Direction == ParameterDirection.InputOutput || parm.Direction == ParameterDirection.Input) && (parm.Value == null))
                    {
                        parm.Value = DBNull.Value;
                    }
                    cmd.Parameters.Add(parm);
                }
            }
        }
        /// <summary>
        /// Runs one statement once per argument row inside a single transaction and returns the sum
        /// of the affected-row counts. For example, paras '[[1,"a"],[2,"b"]]' with 'insert into t
        /// values(:id,:nm)' runs two inserts and returns 2.
        /// </summary>
        public int BatchExecuteSql(string sqlString, string paras)
        {
            List<object[]> paramList = new List<object[]>();
            try
            {
                paramList = JsonHelper.JsonDesByNewtonJson<List<object[]>>(paras);
            }
            catch (Exception)
            {
                // Malformed JSON is reported with the same message used for an argument-count
                // mismatch.
                throw new Exception("SQL语句参数错误");
            }
            int result = 0;
            using (OracleCommand cmd = new OracleCommand())
            {
                try
                {
                    if (paramList.Count > 0)
                    {
                        // BeginTransaction needs an open connection, so it is opened first.
                        if (myConnection.State != ConnectionState.Open)
                            myConnection.Open();
                        OracleTransaction tran = myConnection.BeginTransaction();

                        try
                        {
                            // PrepareCommand below is given null for the transaction, so the
                            // transaction set here stays on the reused command for every row.
                            cmd.Transaction = tran;
                            for (int x = 0; x < paramList.Count; x++)
                            {
                                var param = paramList[x];
                                OracleParameter[] sqlParams = new OracleParameter[param.Length];
                                int idx = 0;

                                // Each row is checked against the placeholder count. A row of the
                                // wrong length throws, and the catch below rolls back the rows
                                // already executed.
                                List<string> paramNameList = ExtractParam(sqlString);
                                if (paramNameList.Count != param.Length)
                                {
                                    throw new Exception("SQL语句参数错误");
                                }
                                foreach (var perParam in param)
                                {
                                    sqlParams[idx] = new OracleParameter(paramNameList[idx], perParam);
                                    idx++;
                                }

                                PrepareCommand(cmd, myConnection, null, sqlString, sqlParams);
                                if (myConnection.State != ConnectionState.Open)
                                    myConnection.Open();
                                result += cmd.ExecuteNonQuery();
                                // Clearing the parameters lets the next row attach new parameters
                                // with the same names to the reused command.
                                cmd.Parameters.Clear();
                            }
                            tran.Commit();
                        }
                        catch (Exception ex)
                        {
                            // Any failing row undoes every earlier row of the batch, then the
                            // exception is rethrown.
                            tran.Rollback();
                            throw ex;
                        }
                    }
                    else
                    {
                        // An empty list such as '[]' runs the SQL exactly once, with no arguments
                        // and no transaction.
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
