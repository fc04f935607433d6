/*
 * Runs SQL through OLE DB over one connection kept in myConnection, which every method shares.
 * CreateDbConnection or TestConnection builds that connection from a JSON description, so one of
 * them has to run before any query method. The query methods reuse the connection and reopen it
 * whenever its State is not Open. When values are passed, they are paired in order with the @name
 * markers that ExtractParam finds in the SQL, and PrepareCommand attaches them to the command.
 * BatchExecuteSql repeats one statement for each inner array of a JSON array, inside one
 * transaction.
 */
using CYVARO.RPA.WinAutomation.CommonUtility;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Text.RegularExpressions;

namespace CYVARO.RPA.Database
{
    /// <summary>
    /// Every method works on the single myConnection field, so calls on one instance run over the
    /// same connection. Until CreateDbConnection or TestConnection has assigned the field, the
    /// query methods have no connection to use.
    /// </summary>
    class Db2 : IDatabase
    {
        /// <summary>
        /// Assigned by CreateDbConnection and TestConnection. A reader from ExecuteReader or
        /// CloseConntection can close it, but that does not stop later queries, because each one
        /// opens it again when its State is not Open.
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
            // The fields are mapped by position: DbName fills Data Source, Port fills port,
            // UserName and Pwd fill the credentials, and DataSource fills the Location key. The
            // two similarly named fields therefore land in different slots.
            string ConStr = String.Format("Provider = IBMDADB2.IBMDBCL1; Data Source = {0};port = {1} ;Persist Security Info = True; User ID = {2}; pwd = {3}; Location = {4};",
                                          dbConnect.DbName, dbConnect.Port, dbConnect.UserName, dbConnect.Pwd, dbConnect.DataSource);
            // The test connection replaces whatever the shared field held. After a test, the
            // instance keeps this now-closed connection, and the next query reopens it rather than
            // any connection made earlier.
            myConnection = new OleDbConnection(ConStr);
            try
            {
                myConnection.Open();
                result = true;
            }
            catch (Exception)
            {
                result = false;
                // A failed Open reaches the caller as the original exception after the finally
                // block runs. On success the method returns true once the connection has been
                // closed again.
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
                // Returns false only when no connection object has been built yet. An existing
                // connection gives true whether it was open or already closed.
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
                string ConStr = String.Format("Provider = IBMDADB2.IBMDBCL1; Data Source = {0};port = {1} ;Persist Security Info = True; User ID = {2}; pwd = {3}; Location = {4};", dbConnect.DbName, dbConnect.Port, dbConnect.UserName, dbConnect.Pwd, dbConnect.DataSource);
                // The new connection replaces the one held before and is opened immediately, so a
                // wrong address or wrong credentials surface here instead of at the first query.
                myConnection = new OleDbConnection(ConStr);
                if (myConnection.State != System.Data.ConnectionState.Open)
                    myConnection.Open();
                // The key is a fresh GUID string on each call. Nothing in this class stores it or
                // links it to myConnection.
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
                    // With no extra arguments the SQL is sent as written, so any @name text inside
                    // it goes to the provider unchanged.
                    if (cmdParams.Length > 0)
                    {
                        OleDbParameter[] cmdParameters = new OleDbParameter[cmdParams.Length];
                        int index = 0;
                        // Values are matched to markers by position. For "select a from tbl where
                        // b = @b" with the single value 111, ExtractParam returns ["@b"] and the
                        // parameter becomes @b = 111.
                        List<String> matchStr = ExtractParam(sqlString);
                        // A count mismatch throws before anything executes. A marker that appears
                        // twice in the SQL counts twice, so "@a ... @a" needs two values.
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
                    // CommandBehavior.CloseConnection ties the shared connection to the returned
                    // reader: closing or disposing the reader also closes myConnection. The next
                    // call then reopens it.
                    var queryReader = cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                    // Clearing detaches the parameter objects from this command once execution has
                    // started.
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
                        // Unlike ExecuteReader, this leaves the connection open after the
                        // statement finishes.
                        if (myConnection.State != System.Data.ConnectionState.Open)
                            myConnection.Open();
                        // The count comes from ExecuteNonQuery, which in ADO.NET gives the rows
                        // changed by insert, update or delete and -1 for other statements.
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
                    // ExecuteScalar returns the first column of the first row and ignores the
                    // rest. For "select max(a) from tbl" on an empty table the database returns
                    // DBNull, which the check below turns into null; an empty result also ends up
                    // as null.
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
                    // With values, the adapter wraps the prepared command, so it runs with the
                    // parameters attached above.
                    dataAdapter = new OleDbDataAdapter(cmd);
                }
                else
                {
                    // Without values, the adapter builds its own select command from the SQL and
                    // the shared connection. The outer cmd then stays empty, and only its Clear
                    // call below touches it.
                    dataAdapter = new OleDbDataAdapter(sqlString, myConnection);
                }
                using (dataAdapter)
                {
                    DataSet dataSet = new DataSet();
                    try
                    {
                        // A data adapter returns the connection to the state it found it in.
                        // Opening the connection here first means Fill leaves it open afterwards.
                        if (myConnection.State != System.Data.ConnectionState.Open)
                            myConnection.Open();
                        // Rows land in a table named "ds". SQL that yields several result sets
                        // adds further tables, named from that base.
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
            // Every @ followed by word characters is a marker, in textual order, including any
            // inside quoted literals. For example, "insert into tbl(username,password) values
            // (@username,@password)" yields ["@username", "@password"].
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
            // A null transaction leaves cmd.Transaction as it was. BatchExecuteSql relies on this:
            // it sets the transaction on the command itself and then passes null here for every
            // row.
            if (trans != null)
            {
                cmd.Transaction = trans;
            }
            cmd.CommandType = System.Data.CommandType.Text;
            if (cmdParms != null)
            {
                foreach (OleDbParameter parameter in cmdParms)
                {
                    // A null value, whether from the caller or from a JSON null, becomes
                    // DBNull.Value so that the provider sends SQL NULL. Parameters built in this
                    // class keep the default Input direction, so this test applies to each of
                    // them.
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
                // paras is read as a list of object arrays, one inner array per execution. For
                // example, "[[111,'qwe'],[222,'aa'],[333,'ccc']]" gives three runs of two values
                // each.
                cmdParams = JsonHelper.JsonDesByNewtonJson<List<object[]>>(paras);
            }
            catch (Exception)
            {
                // Any deserialisation failure is replaced by the same generic parameter error, so
                // the parser's own message does not reach the caller.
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
                            // BeginTransaction needs an open connection, so a closed shared
                            // connection is reopened first.
                            if (myConnection.State != System.Data.ConnectionState.Open)
                                myConnection.Open();
                            // One transaction covers every row of the batch.
                            OleDbTransaction trans = myConnection.BeginTransaction();
                            try
                            {
                                cmd.Transaction = trans;
                                // Each row is paired with the markers on its own. With "update tbl
                                // set t= @t where username = @username", the row [222,'aa'] runs
                                // with @t = 222 and @username = 'aa'.
                                for (int i = 0; i < cmdParams.Count; i++)
                                {
                                    OleDbParameter[] cmdParameters = new OleDbParameter[cmdParams[i].Length];
                                    int index = 0;
                                    List<String> matchStr = ExtractParam(sqlString);
                                    // A row whose length differs from the marker count throws
                                    // inside the transaction, so rows already executed are rolled
                                    // back.
                                    if (matchStr.Count != cmdParams[i].Length) { throw new Exception("SQL语句参数错误"); }
                                    foreach (var item in cmdParams[i])
                                    {
                                        cmdParameters[index] = new OleDbParameter(matchStr[index], item);
                                        index++;
                                    }
                                    PrepareCommand(cmd, myConnection, null, sqlString, cmdParameters);
                                    if (myConnection.State != System.Data.ConnectionState.Open)
                                        myConnection.Open();
                                    // Affected counts add up across rows: three updates that each
                                    // touch one row give 3.
                                    cmdSqlRow += cmd.ExecuteNonQuery();
                                    cmd.Parameters.Clear();
                                }
                                // Commit runs only after every row has succeeded, so the batch
                                // applies completely or not at all.
                                trans.Commit();
                            }
                            catch (Exception ex)
                            {
                                // Any failure, whether a parameter mismatch or a provider error,
                                // rolls back every row of the batch before the exception is
                                // rethrown.
                                trans.Rollback();
                                throw ex;
                            }
                        }
                        else
                        {
                            // An empty array, "[]", runs the SQL once without parameters; a closed
                            // connection is reopened first.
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
                    // Returns the summed count for a batch, or the single statement's count when
                    // the array was empty.
                    return cmdSqlRow;
                }
            }
        }
        #endregion
    }
}
