/*
 * Runs SQL against a file database opened through the Jet OLE DB 4.0 provider. Filepath is the
 * only connection detail it takes from the JSON description. One OleDbConnection in myConnection
 * is shared by all methods: CreateDbConnection or TestConnection sets it, and every query reopens
 * it when it finds it closed. When values are passed, they bind in order to the @name markers
 * found by ExtractParam and are attached by PrepareCommand. BatchExecuteSql runs one statement per
 * inner JSON array inside a single transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using CYVARO.RPA.WinAutomation.CommonUtility;
using System.Data.Common;
using System.Text.RegularExpressions;

namespace CYVARO.RPA.Database
{
    /// <summary>
    /// All state lives in myConnection, so every query on an instance shares one connection.
    /// CreateDbConnection or TestConnection has to assign the field before any query method is
    /// called.
    /// </summary>
    class DbAccess : IDatabase
    {
        /// <summary>
        /// Replaced by each call to CreateDbConnection or TestConnection. It may be closed by
        /// CloseConntection or by a reader from ExecuteReader, and the next query reopens it.
        /// </summary>
        private OleDbConnection myConnection;

        #region 开启|关闭数据库连接
        /// <summary>
        /// 测试数据库连接
        /// </summary>
        /// <param name="dbConnectStr">数据库连接字符串</param>
        /// <returns></returns>
        public bool TestConnection(string dbConnectStr)
        {
            bool result = false;
            DbServerConnStr dbConnect = JsonHelper.JsonDesByNewtonJson<DbServerConnStr>(dbConnectStr);
            // Only Filepath is used. Port, user and password fields of the description play no
            // part in this connection string.
            string ConStr = String.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};", dbConnect.Filepath);
            // The test connection overwrites the shared field. After a test, the instance holds
            // this closed connection, and queries reopen it.
            myConnection = new OleDbConnection(ConStr);
            try
            {
                myConnection.Open();
                result = true;
            }
            catch (Exception)
            {
                result = false;
                // An exception from Open propagates as is after the finally block closes the
                // connection. A successful test returns true with the connection closed.
                throw;
            }
            finally
            {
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
                // False only when no connection object exists yet. Otherwise true, whether or not
                // it had to be closed.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 创建数据库连接
        /// </summary>
        /// <param name="dbConnectStr">数据库连接字符串</param>
        /// <returns></returns>
        public string CreateDbConnection(string dbConnectStr)
        {
            string key = string.Empty;
            try
            {
                DbServerConnStr dbConnect = JsonHelper.JsonDesByNewtonJson<DbServerConnStr>(dbConnectStr);
                string ConStr = String.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};", dbConnect.Filepath);
                // Swaps in a new connection and opens it at once, so a bad file path fails here
                // rather than at the first query.
                myConnection = new OleDbConnection(ConStr);
                if (myConnection.State != System.Data.ConnectionState.Open)
                    myConnection.Open();
                // Each call returns a new GUID string. This class keeps no record of it and does
                // not associate it with the connection.
                key = Guid.NewGuid().ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return key;
        }
        #endregion

        #region IDatabase实现函数
        /// <summary>
        /// 执行无参sql返回DataSet，执行多参SQL
        /// </summary>
        /// <param name="sqlString">无参数sql返回DataSet/多参数SQL</param>
        /// <param name="cmdParams">执行多参SQL语句时需要传入的参数</param>
        /// <returns></returns>
        public DbDataReader ExecuteReader(string sqlString, params object[] cmdParams)
        {
            using (OleDbCommand cmd = new OleDbCommand())
            {
                try
                {
                    // An empty argument list sends the SQL unchanged, with no parameters attached.
                    if (cmdParams.Length > 0)
                    {
                        OleDbParameter[] cmdParameters = new OleDbParameter[cmdParams.Length];
                        int index = 0;
                        // Markers and values pair by position. For "select a from tbl where b =
                        // @b" called with 111, the marker list is ["@b"] and the value 111 binds
                        // to @b.
                        List<String> matchStr = ExtractParam(sqlString);
                        // Thrown before execution when the counts differ. A marker written twice
                        // in the SQL needs two values.
                        if (matchStr.Count != cmdParams.Length) { throw new Exception("SQL语句参数错误"); }
                        foreach (var item in cmdParams)
                        {
                            cmdParameters[index] = new OleDbParameter(matchStr[index], item);
                            index++;
                        }
                        PrepareCommand(cmd, myConnection, null, sqlString, cmdParameters);
                    }
                    else
                    {
                        cmd.Connection = myConnection;
                        cmd.CommandText = sqlString;
                    }
                    if (myConnection.State != System.Data.ConnectionState.Open)
                        myConnection.Open();
                    // Because of CommandBehavior.CloseConnection, closing the returned reader also
                    // closes myConnection. Later calls reopen it.
                    var queryReader = cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                    // Removes the parameters from this command after execution.
                    if (cmdParams.Length > 0)
                        cmd.Parameters.Clear();
                    return queryReader;
                }
                catch (OleDbException ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 执行无参数SQL语句及多参数的SQL语句
        /// </summary>
        /// <param name="sqlString">待执行的SQL语句</param>
        /// <param name="cmdParams">可变参数列表，此参数与查询SQL语句中的参数一一对应（按照SQL语句的先后顺序）</param>
        /// <returns>执行SQL语句影响的行数</returns>
        public int ExecuteSql(string sqlString, params object[] cmdParams)
        {
            {
                using (OleDbCommand cmd = new OleDbCommand())
                {
                    try
                    {
                        if (cmdParams.Length > 0)
                        {
                            OleDbParameter[] cmdParameters = new OleDbParameter[cmdParams.Length];
                            int index = 0;
                            List<String> matchStr = ExtractParam(sqlString);
                            if (matchStr.Count != cmdParams.Length) { throw new Exception("SQL语句参数错误"); }
                            foreach (var item in cmdParams)
                            {
                                cmdParameters[index] = new OleDbParameter(matchStr[index], item);
                                index++;
                            }
                            PrepareCommand(cmd, myConnection, null, sqlString, cmdParameters);
                        }
                        else
                        {
                            cmd.Connection = myConnection;
                            cmd.CommandText = sqlString;
                        }
                        // The connection is left open after this call, whereas ExecuteReader hands
                        // closing over to its reader.
                        if (myConnection.State != System.Data.ConnectionState.Open)
                            myConnection.Open();
                        // ExecuteNonQuery reports the rows changed by insert, update or delete,
                        // and -1 for other statements.
                        int rows = cmd.ExecuteNonQuery();
                        if (cmdParams.Length > 0)
                            cmd.Parameters.Clear();
                        return rows;
                    }
                    catch (OleDbException ex)
                    {
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// 执行查询语句，返回查询结果，查询语句可以是有参数查询语句PS:（当返回空时，扩展方法会返回类型的默认值）
        /// </summary>
        /// <param name="sqlString">待执行的查询SQL语句</param>
        /// <param name="cmdParams"></param>
        /// <returns>查询结果</returns>
        public object GetSingle(string sqlString, params object[] cmdParams)
        {
            using (OleDbCommand cmd = new OleDbCommand())
            {
                try
                {
                    if (cmdParams.Length > 0) //有参数
                    {
                        OleDbParameter[] cmdParameters = new OleDbParameter[cmdParams.Length];
                        int index = 0;
                        List<String> matchStr = ExtractParam(sqlString);
                        if (matchStr.Count != cmdParams.Length) { throw new Exception("SQL语句参数错误"); }
                        foreach (var item in cmdParams)
                        {
                            cmdParameters[index] = new OleDbParameter(matchStr[index], item);
                            index++;
                        }
                        PrepareCommand(cmd, myConnection, null, sqlString, cmdParameters);
                    }
                    else
                    {
                        cmd.Connection = myConnection;
                        cmd.CommandText = sqlString;
                    }
                    if (myConnection.State != System.Data.ConnectionState.Open)
                        myConnection.Open();
                    // Only the first column of the first row is returned. An aggregate over no
                    // rows, such as "select count(*) from tbl where 1=0", still gives 0, whereas
                    // "select max(a)" on an empty table gives DBNull, which becomes null below.
                    object obj = cmd.ExecuteScalar();
                    //清除连接参数；
                    if (cmdParams.Length > 0) { cmd.Parameters.Clear(); }
                    //处理返回空类型数据DB_NULL转化成null;
                    if (object.Equals(obj, null) || object.Equals(obj, DBNull.Value))
                        return null;
                    return obj;
                }
                catch (OleDbException ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 执行查询语句，返回DataSet，查询语句可以是有参数查询语句
        /// </summary>
        /// <param name="sqlString">执行无参数sql返回DataSet</param>
        /// <param name="cmdParams"></param>
        /// <returns></returns>
        public DataSet Query(string sqlString, params object[] cmdParams)
        {
            using (OleDbCommand cmd = new OleDbCommand())
            {
                OleDbDataAdapter dataAdapter;
                if (cmdParams.Length > 0)
                {
                    OleDbParameter[] cmdParameters = new OleDbParameter[cmdParams.Length];
                    int index = 0;
                    List<String> matchStr = ExtractParam(sqlString);
                    if (matchStr.Count != cmdParams.Length) { throw new Exception("SQL语句参数错误"); }
                    foreach (var item in cmdParams)
                    {
                        cmdParameters[index] = new OleDbParameter(matchStr[index], item);
                        index++;
                    }
                    PrepareCommand(cmd, myConnection, null, sqlString, cmdParameters);
                    // The adapter takes the prepared command, including its parameters, as its
                    // select command.
                    dataAdapter = new OleDbDataAdapter(cmd);
                }
                else
                {
                    // With no values, the adapter creates its own command from the SQL and the
                    // shared connection, leaving cmd unused apart from the Clear call below.
                    dataAdapter = new OleDbDataAdapter(sqlString, myConnection);
                }
                using (dataAdapter)
                {
                    DataSet dataSet = new DataSet();
                    try
                    {
                        // Fill restores the connection to the state it found it in, so opening it
                        // here keeps it open after the fill.
                        if (myConnection.State != System.Data.ConnectionState.Open)
                            myConnection.Open();
                        // The first result set fills a table named "ds". Additional result sets
                        // become further tables with names derived from it.
                        dataAdapter.Fill(dataSet, "ds");
                        cmd.Parameters.Clear();
                    }
                    catch (OleDbException ex)
                    {
                        throw ex;
                    }
                    return dataSet;
                }
            }
        }

        /// <summary>
        /// 根据正则表达式来获取Sql语句中的参数
        /// </summary>
        /// <param name="sql">要获取参数的sql语句</param>
        /// <returns></returns>
        private List<String> ExtractParam(string sql)
        {
            List<String> vars = new List<String>();
            // Matches every @ followed by word characters, in order of appearance and duplicates
            // included. "update tbl set t= @t where username = @username" yields ["@t",
            // "@username"].
            MatchCollection matches = Regex.Matches(sql, @"@\w+");
            foreach (var item in matches)
            {
                vars.Add(item.ToString());
            }
            return vars;
        }

        /// <summary>
        /// 为SQL语句准备好参数
        /// </summary>
        /// <param name="cmd">SQL命令</param>
        /// <param name="conn">数据库连接</param>
        /// <param name="trans">数据库连接PS:事物</param>
        /// <param name="cmdText">数据库连接字符串查询SQL</param>
        /// <param name="cmdParms">查询SQL执行参数</param>
        private static void PrepareCommand(OleDbCommand cmd, OleDbConnection conn, OleDbTransaction trans, string cmdText, OleDbParameter[] cmdParms)
        {
            cmd.Connection = conn;
            cmd.CommandText = cmdText;
            // Passing null keeps any transaction already set on the command. BatchExecuteSql
            // depends on that, because it assigns the transaction to the command and passes null
            // for each row.
            if (trans != null)
            {
                cmd.Transaction = trans;
            }
            cmd.CommandType = System.Data.CommandType.Text;
            if (cmdParms != null)
            {
                foreach (OleDbParameter parameter in cmdParms)
                {
                    // A null value turns into DBNull.Value so that SQL NULL is sent. The
                    // parameters built here all keep the default Input direction, so each one is
                    // checked.
                    if ((parameter.Direction == System.Data.ParameterDirection.InputOutput || parameter.Direction == System.Data.ParameterDirection.Input) && (parameter.Value == null))
                    {
                        parameter.Value = DBNull.Value;
                    }
                    cmd.Parameters.Add(parameter);
                }
            }
        }

        /// <summary>
        /// 批量执行SQL语句
        /// </summary>
        /// <param name="sqlString">批量执行SQL字符串</param>
        /// String: "[[111],[222],[333]]"  对应 SQL:"select a from tbl where b = @b "
        /// String: "[['qwe','1231231'],['admin','123456']]" 对应SQL: "insert into tbl(username,password) values (@username,@password)"
        /// String:"[[111,'qwe'],[222,'aa'],[333,'ccc']]" 对应SQL: "update tbl set t= @t where username = @username"
        /// <returns>执行SQL语句影响的行数</returns>
        public int BatchExecuteSql(string sqlString, string paras)
        {
            List<object[]> cmdParams = new List<object[]>();
            try
            {
                // Expects a JSON array of arrays, one inner array of values per execution. For
                // example, "[['qwe','1231231'],['admin','123456']]" gives two executions with two
                // values each.
                cmdParams = JsonHelper.JsonDesByNewtonJson<List<object[]>>(paras);
            }
            catch (Exception)
            {
                // A parse failure surfaces only as this generic message.
                throw new Exception("SQL语句参数错误");
            }
            int cmdSqlRow = 0;
            {
                using (OleDbCommand cmd = new OleDbCommand())
                {
                    try
                    {
                        if (cmdParams.Count > 0)
                        {
                            // Starting a transaction needs an open connection, so it is reopened
                            // here if needed.
                            if (myConnection.State != System.Data.ConnectionState.Open)
                                myConnection.Open();
                            // The transaction spans every row, so a failure on any row undoes all
                            // of them.
                            OleDbTransaction trans = myConnection.BeginTransaction();
                            try
                            {
                                cmd.Transaction = trans;
                                // Each inner array is checked and bound separately against the
                                // same marker list. Row ['admin','123456'] against
                                // "@username,@password" binds @username = 'admin' and @password =
                                // '123456'.
                                for (int i = 0; i < cmdParams.Count; i++)
                                {
                                    OleDbParameter[] cmdParameters = new OleDbParameter[cmdParams[i].Length];
                                    int index = 0;
                                    List<String> matchStr = ExtractParam(sqlString);
                                    // A mismatched row throws here, inside the transaction, so
                                    // earlier rows are rolled back with it.
                                    if (matchStr.Count != cmdParams[i].Length) { throw new Exception("SQL语句参数错误"); }
                                    foreach (var item in cmdParams[i])
                                    {
                                        cmdParameters[index] = new OleDbParameter(matchStr[index], item);
                                        index++;
                                    }
                                    PrepareCommand(cmd, myConnection, null, sqlString, cmdParameters);
                                    if (myConnection.State != System.Data.ConnectionState.Open)
                                        myConnection.Open();
                                    // Counts accumulate: two inserts of one row each return 2.
                                    cmdSqlRow += cmd.ExecuteNonQuery();
                                    cmd.Parameters.Clear();
                                }
                                // Reached only if every row succeeded.
                                trans.Commit();
                            }
                            catch (Exception ex)
                            {
                                // Rolls back all rows executed so far, then rethrows the failure.
                                trans.Rollback();
                                throw ex;
                            }
                        }
                        else
                        {
                            // An empty array, "[]", runs the SQL once with no parameters and no
                            // transaction, on the connection, reopened first if closed.
                            cmd.Connection = myConnection;
                            cmd.CommandText = sqlString;
                            if (myConnection.State != System.Data.ConnectionState.Open)
                                myConnection.Open();
                            cmdSqlRow = cmd.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                    // The total is the sum over the batch, or the single statement's count when
                    // the array was empty.
                    return cmdSqlRow;
                }
            }
        }
        #endregion
    }
}
