/*
 * Implements IDatabase for a SQLite database file through System.Data.SQLite. The JSON settings
 * are deserialized into DbServerConnStr, but only Filepath and Pwd shape the connection string;
 * host, port, user and database name are ignored. One SQLiteConnection field is shared by all
 * methods. CreateDbConnection sets it, TestConnection replaces it, and each execute call reopens
 * it on demand. Positional arguments are paired with the @names that ExtractParam finds in the SQL
 * text and bound by PrepareCommand. BatchExecuteSql runs one statement per argument row inside a
 * single transaction and commits only if every row succeeds.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using CYVARO.RPA.WinAutomation.CommonUtility;

namespace CYVARO.RPA.Database
{
    /// <summary>
    /// Keeps one connection at a time. Each call to CreateDbConnection or TestConnection swaps it
    /// without closing the previous instance.
    /// </summary>
    class DbSqlite : IDatabase
    {
        /// <summary>
        /// Every execute method reads this field's State. CreateDbConnection has to run first,
        /// otherwise the field is null and the first State check throws.
        /// </summary>
        private SQLiteConnection myConnection;
        /// <summary>
        /// Opens and then closes a connection to the file to prove the settings work. Afterward
        /// myConnection holds that closed connection, so a later execute call reopens it instead of
        /// using whatever CreateDbConnection built.
        /// </summary>
        public bool TestConnection(string dbConnectStr)
        {
            bool result = false;
            //定义连接  
            DbServerConnStr connStr = JsonHelper.JsonDesByNewtonJson<DbServerConnStr>(dbConnectStr);
            string connString = string.Empty;
            // The Password key is added only when Pwd is non-empty. An empty or missing Pwd
            // produces just the Data Source and the Version=3 format selector.
            if (string.IsNullOrEmpty(connStr.Pwd))
            {
                 connString = string.Format(" Data Source={0};Version=3", connStr.Filepath);
            }
            else
            {
                 // For example, Filepath "C:\data\a.db" with Pwd "p" gives " Data
                 // Source=C:\data\a.db;Version=3;Password=p".
                 connString = string.Format(" Data Source={0};Version=3;Password={1}", connStr.Filepath, connStr.Pwd);
            }
            //创建一个连接实例  
            myConnection = new SQLiteConnection(connString);
            try
            {
                //打开连接  
                myConnection.Open();
                result = true;
            }
            catch (Exception)
            {
                result = false;
                // A failed open surfaces as the provider's exception after finally has closed the
                // connection, so the method either returns true or throws.
                throw;
            }
            finally
            {
                //关闭连接  
                myConnection.Close();
            }
            return result;
        }

        /// <summary>
        /// 关闭连接
        /// </summary>
        public bool CloseConntection()
        {
            // Returns true whenever a connection object exists, open or not. Returns false only
            // before any connection has been created.
            try
            {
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
        /// 创建连接
        /// </summary>
        public string CreateDbConnection(string dbConnectStr)
        {
            string resultId = string.Empty;
            try
            {
                DbServerConnStr connStr = JsonHelper.JsonDesByNewtonJson<DbServerConnStr>(dbConnectStr);
                string connString = string.Empty;
                if (string.IsNullOrEmpty(connStr.Pwd))
                {
                    connString = string.Format(" Data Source={0};Version=3", connStr.Filepath);
                }
                else
                {
                    connString = string.Format(" Data Source={0};Version=3;Password={1}", connStr.Filepath, connStr.Pwd);
                }
                // Builds a new connection from the file path every time and overwrites the field.
                myConnection = new SQLiteConnection(connString);
                if (myConnection.State != ConnectionState.Open)
                {
                    myConnection.Open();
                }
                // The returned GUID is produced only after Open succeeds and identifies nothing
                // inside this class.
                resultId = Guid.NewGuid().ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return resultId;
        }

        /// <summary>
        /// 执行一个查询语句。
        /// </summary>
        /// <param name="sqlString">执行的命令文本</param>
        /// <param name="cmdParams">执行命令所需的sql语句对应参数</param>
        public DbDataReader ExecuteReader(string sqlString, params object[] cmdParams)
        {
            // The returned reader was opened with CommandBehavior.CloseConnection. Closing it
            // closes the shared myConnection, which the next execute call reopens.
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                try
                {
                    //存在参数的情况
                    if (cmdParams.Length > 0)
                    {
                        SQLiteParameter[] parameters = new SQLiteParameter[cmdParams.Length];
                        //参数下标 从0开始
                        int counter = 0;
                        List<string> textParam = ExtractParam(sqlString);
                        // Pairing is by position. For example, "select * from t where id=@id and
                        // k=@k" with (5, "x") binds @id=5 and @k="x". A repeated name must be
                        // supplied once per occurrence.
                        if (textParam.Count != cmdParams.Length)
                        {
                            throw new Exception("SQL语句参数错误");
                        }
                        foreach (var parastr in cmdParams)
                        {

                            // The parameter name is taken from the SQL text. SQLiteParameter
                            // derives the type from the value object.
                            parameters[counter] = new SQLiteParameter(textParam[counter], parastr);
                            counter++;
                        }
                        PrepareCommand(cmd, myConnection, null, sqlString, parameters);
                    }
                    else
                    {
                        // With no arguments the text runs unchanged and no parameters are
                        // attached.
                        cmd.Connection = myConnection;
                        cmd.CommandText = sqlString;
                    }
                    // The connection may have been closed by a previous reader or by
                    // CloseConntection, so it is reopened before use.
                    if (myConnection.State != ConnectionState.Open)
                    {
                        myConnection.Open();
                    }
                    SQLiteDataReader sqlDataReader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                    if (cmdParams.Length > 0)
                    {
                        // Clearing happens after execution, once the values have been bound.
                        cmd.Parameters.Clear();
                    }
                    return sqlDataReader;
                }
                catch (SQLiteException ex)
                {
                    throw ex;
                }
            }
        }
        /// <summary>
        /// 执行非查询sql任务
        /// </summary>
        public int ExecuteSql(string sqlString, params object[] cmdParams)
        {
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                try
                {
                    //存在参数的情况
                    if (cmdParams.Length > 0)
                    {
                        SQLiteParameter[] parameters = new SQLiteParameter[cmdParams.Length];
                        //参数下标 从0开始
                        int counter = 0;
                        List<string> textParam = ExtractParam(sqlString);
                        if (textParam.Count != cmdParams.Length)
                        {
                            throw new Exception("SQL语句参数错误");
                        }
                        foreach (var parastr in cmdParams)
                        {

                            parameters[counter] = new SQLiteParameter(textParam[counter], parastr);
                            counter++;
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
                    // Returns the number of rows affected, as reported by SQLite for the
                    // statement.
                    int rows = cmd.ExecuteNonQuery();
                    if (cmdParams.Length > 0)
                    {
                        cmd.Parameters.Clear();
                    }
                    return rows;
                }
                catch (SQLiteException ex)
                {
                    throw ex;
                }
            }
        }
        /// <summary>
        /// 执行查询语句
        /// </summary>
        public object GetSingle(string sqlString, params object[] cmdParams)
        {
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                try
                {
                    //存在参数的情况
                    if (cmdParams.Length > 0)
                    {
                        SQLiteParameter[] parameters = new SQLiteParameter[cmdParams.Length];
                        //参数下标 从0开始
                        int counter = 0;
                        List<string> textParam = ExtractParam(sqlString);
                        if (textParam.Count != cmdParams.Length)
                        {
                            throw new Exception("SQL语句参数错误");
                        }
                        foreach (var parastr in cmdParams)
                        {

                            parameters[counter] = new SQLiteParameter(textParam[counter], parastr);
                            counter++;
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
                    object obj = cmd.ExecuteScalar();
                    if (cmdParams.Length > 0)
                    {
                        cmd.Parameters.Clear();
                    }
                    // ExecuteScalar yields null when there are no rows and DBNull.Value for a NULL
                    // first column. Both map to null, so callers see no difference between the
                    // two.
                    if (object.Equals(obj, null) || object.Equals(obj, DBNull.Value))
                    {
                        return null;
                    }
                    else
                    {
                        return obj;
                    }
                }
                catch (SQLiteException ex)
                {
                    throw ex;
                }
            }
        }
        /// <summary>
        /// 执行查询返回dataset
        /// </summary>
        public DataSet Query(string sqlString, params object[] cmdParams)
        {
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                SQLiteDataAdapter command;
                //存在参数的情况
                if (cmdParams.Length > 0)
                {
                    SQLiteParameter[] parameters = new SQLiteParameter[cmdParams.Length];
                    //参数下标 从0开始
                    int counter = 0;
                    List<string> textParam = ExtractParam(sqlString);
                    if (textParam.Count != cmdParams.Length)
                    {
                        throw new Exception("SQL语句参数错误");
                    }
                    foreach (var parastr in cmdParams)
                    {

                        parameters[counter] = new SQLiteParameter(textParam[counter], parastr);
                        counter++;
                    }
                    PrepareCommand(cmd, myConnection, null, sqlString, parameters);
                    // With arguments, the adapter reuses the prepared cmd. Without arguments it
                    // creates its own command from the text and connection.
                    command = new SQLiteDataAdapter(cmd);
                }
                else
                {
                    command = new SQLiteDataAdapter(sqlString, myConnection);
                }
                using (command)
                {
                    DataSet dataSet = new DataSet();
                    try
                    {
                        if (myConnection.State != ConnectionState.Open)
                        {
                            myConnection.Open();
                        }
                        // Because the connection is already open, Fill leaves it open afterward.
                        // The result table is always named "ds".
                        command.Fill(dataSet, "ds");
                        cmd.Parameters.Clear();
                    }
                    catch (SQLiteException ex)
                    {
                        throw ex;
                    }
                    return dataSet;
                }
            }
        }

        private List<string> ExtractParam(string sql)
        {
            List<string> keyCollection = new List<string>();
            // Matches @ followed by word characters, in order and with duplicates. For example,
            // "insert into t values(@a,@b)" gives ["@a", "@b"]. An @word inside a quoted string
            // counts too, which changes the expected argument count.
            var mc = Regex.Matches(sql, @"@\w+");
            foreach (var item in mc)
            {
                keyCollection.Add(item.ToString());
            }
            return keyCollection;
        }
        /// <summary>
        /// Attaches the connection, text and parameters to cmd. A null value on an Input or
        /// InputOutput parameter is replaced with DBNull.Value, because a null Value counts as a
        /// parameter that was never supplied.
        /// </summary>
        private static void PrepareCommand(SQLiteCommand cmd, SQLiteConnection conn, SQLiteTransaction trans, string cmdText, SQLiteParameter[] cmdParms)
        {
            cmd.Connection = conn;
            cmd.CommandText = cmdText;
            if (trans != null)
            {
                cmd.Transaction = trans;
            }
            cmd.CommandType = CommandType.Text;
            if (cmdParms != null)
            {
                foreach (SQLiteParameter parameter in cmdParms)
                {
                    if ((parameter.Direction == ParameterDirection.InputOutput || parameter.Direction == ParameterDirection.Input) &&
                        (parameter.Value == null))
                    {
                        parameter.Value = DBNull.Value;
                    }
                    // Every parameter is added with no name check, so a name that repeats in the
                    // text is added once per occurrence, each with its own value.
                    cmd.Parameters.Add(parameter);
                }
            }
        }

        /// <summary>
        /// paras must be a JSON array of argument arrays. For example, [[1,"a"],[2,"b"]] executes
        /// the statement twice, and the returned total adds both row counts. JSON that fails to
        /// parse is reported as the generic parameter error.
        /// </summary>
        public int BatchExecuteSql(string sqlString, string paras)
        {
            List<object[]> listParams = new List<object[]>();
            try
            {
                listParams = JsonHelper.JsonDesByNewtonJson<List<object[]>>(paras);
            }
            catch (Exception)
            {
                throw new Exception("SQL语句参数错误");
            }
            int rows = 0;
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                try
                {
                    if (listParams.Count > 0)
                    {
                        // BeginTransaction needs the connection to be open already, so it is
                        // reopened on demand first.
                        if (myConnection.State != ConnectionState.Open)
                        {
                            myConnection.Open();
                        }
                        // The transaction covers every row of the batch until Commit or Rollback.
                        SQLiteTransaction mySqlTrans = myConnection.BeginTransaction();
                        try
                        {
                            // Assigned once. PrepareCommand receives null for trans, so it does
                            // not overwrite this.
                            cmd.Transaction = mySqlTrans;
                            for (int i = 0; i < listParams.Count; i++)
                            {
                                object[] cmdParams = (object[])listParams[i];
                                //存在参数的情况
                                SQLiteParameter[] parameters = new SQLiteParameter[cmdParams.Length];
                                //参数下标 从0开始
                                int counter = 0;
                                List<string> textParam = ExtractParam(sqlString);
                                // A row whose value count differs from the @names in the text
                                // throws. The catch below then rolls back every row already
                                // executed.
                                if (textParam.Count != cmdParams.Length)
                                {
                                    throw new Exception("SQL语句参数错误");
                                }
                                foreach (var parastr in cmdParams)
                                {

                                    parameters[counter] = new SQLiteParameter(textParam[counter], parastr);
                                    counter++;
                                }
                                PrepareCommand(cmd, myConnection, null, sqlString, parameters);
                                if (myConnection.State != ConnectionState.Open)
                                {
                                    myConnection.Open();
                                }
                                rows += cmd.ExecuteNonQuery();
                                // Empties the collection so that the next row's PrepareCommand
                                // adds only that row's parameters, without entries left over from
                                // this one.
                                cmd.Parameters.Clear();
                            }
                            mySqlTrans.Commit();
                        }
                        catch (Exception ex)
                        {
                            // Rolls the whole batch back, then rethrows so the caller sees the
                            // failure.
                            mySqlTrans.Rollback();
                            throw ex;
                        }
                    }
                    else
                    {
                        // An empty argument list runs the statement once as plain text, with no
                        // transaction.
                        cmd.Connection = myConnection;
                        cmd.CommandText = sqlString;
                        if (myConnection.State != ConnectionState.Open)
                        {
                            myConnection.Open();
                        }
                        rows = cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                return rows;
            }
        }
    }
}
