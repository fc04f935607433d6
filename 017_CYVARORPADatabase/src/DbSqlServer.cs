/*
 * Wraps a single SQL Server connection behind IDatabase. A JSON settings string is deserialized
 * into DbServerConnStr and formatted into a connection string, and the resulting SqlConnection is
 * kept in one field that every later call reuses. CreateDbConnection must run before the execute
 * methods, because they read myConnection.State and would throw on a null field. Each execute
 * method pairs its positional arguments with the @names that ExtractParam finds in the SQL text,
 * binds them through PrepareCommand, and reopens the shared connection if it is closed.
 * BatchExecuteSql repeats one statement for many argument rows inside one transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using CYVARO.RPA.WinAutomation.CommonUtility;

namespace CYVARO.RPA.Database
{
    /// <summary>
    /// Holds one connection at a time. Both CreateDbConnection and TestConnection replace it, and
    /// neither closes the instance it replaces.
    /// </summary>
    class DbSqlServer : IDatabase
    {
        /// <summary>
        /// Shared by every method. A reader from ExecuteReader closes it when the reader is closed,
        /// so each method checks State before running.
        /// </summary>
        private SqlConnection myConnection;
        /// <summary>
        /// Builds a connection the same way as CreateDbConnection, opens it, then closes it in
        /// finally. This also leaves myConnection pointing at that closed connection.
        /// </summary>
        public bool TestConnection(string dbConnectStr)
        {
            bool result = false;
            //定义连接  
            DbServerConnStr connStr = JsonHelper.JsonDesByNewtonJson<DbServerConnStr>(dbConnectStr);
            // The comma is SQL Server's host,port form. For example, DataSource "srv" and Port
            // "1433" give "Data Source = srv,1433".
            string connString = string.Format("Data Source = {0},{1};Initial Catalog = {2};User Id = {3};Password = {4};", connStr.DataSource, connStr.Port, connStr.DbName, connStr.UserName, connStr.Pwd);
            //创建一个连接实例  
            myConnection = new SqlConnection(connString);
            try
            {
                //打开连接  
                myConnection.Open();
                result = true;
            }
            catch (Exception)
            {
                result = false;
                // A failed open reaches the caller as the driver's exception after finally has
                // run, so callers never receive false from a failure.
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
            // Returns true whenever a connection object exists, whether or not it was open.
            // Returns false only before any connection has been created.
            try
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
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
                string connString = string.Format("Data Source = {0},{1};Initial Catalog = {2};User Id = {3};Password = {4};",
                 connStr.DataSource, connStr.Port, connStr.DbName, connStr.UserName, connStr.Pwd);
                // Each call builds a fresh SqlConnection and overwrites the field.
                myConnection = new SqlConnection(connString);
                if (myConnection.State != ConnectionState.Open)
                {
                    myConnection.Open();
                }
                // The id is a new GUID with no tie to the connection. It is produced only after
                // Open succeeds, so a failed open throws instead of returning the empty string.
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
            // CommandBehavior.CloseConnection ties the shared connection to the returned reader.
            // Closing the reader closes myConnection, and the next call reopens it.
            using (SqlCommand cmd = new SqlCommand())
            {
                try
                {
                    //存在参数的情况
                    if (cmdParams.Length > 0)
                    {
                        SqlParameter[] parameters = new SqlParameter[cmdParams.Length];
                        //参数下标 从0开始
                        int counter = 0;
                        List<string> textParam = ExtractParam(sqlString);
                        // Binding is by position: the n-th @name in the text gets cmdParams[n].
                        // For example, "where a=@a and b=@b" with (1, 2) binds @a=1 and @b=2. A
                        // name written twice counts twice, so "@a or @a" needs two arguments.
                        if (textParam.Count != cmdParams.Length)
                        {
                            throw new Exception("SQL语句参数错误");
                        }
                        foreach (var parastr in cmdParams)
                        {

                            // The name comes from the SQL text, and SqlParameter infers the
                            // database type from the value object.
                            parameters[counter] = new SqlParameter(textParam[counter], parastr);
                            counter++;
                        }
                        PrepareCommand(cmd, myConnection, null, sqlString, parameters);
                    }
                    else
                    {
                        // With no arguments the text runs as written.
                        cmd.Connection = myConnection;
                        cmd.CommandText = sqlString;
                    }
                    // The connection may have been closed by an earlier reader or by
                    // CloseConntection, so it is reopened here.
                    if (myConnection.State != ConnectionState.Open)
                    {
                        myConnection.Open();
                    }
                    SqlDataReader sqlDataReader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                    if (cmdParams.Length > 0)
                    {
                        // Runs after ExecuteReader has already sent the values, so clearing only
                        // detaches the parameter objects from the command.
                        cmd.Parameters.Clear();
                    }
                    return sqlDataReader;
                }
                catch (SqlException ex)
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
            using (SqlCommand cmd = new SqlCommand())
            {
                try
                {
                    //存在参数的情况
                    if (cmdParams.Length > 0)
                    {
                        SqlParameter[] parameters = new SqlParameter[cmdParams.Length];
                        //参数下标 从0开始
                        int counter = 0;
                        List<string> textParam = ExtractParam(sqlString);
                        if (textParam.Count != cmdParams.Length)
                        {
                            throw new Exception("SQL语句参数错误");
                        }
                        foreach (var parastr in cmdParams)
                        {

                            parameters[counter] = new SqlParameter(textParam[counter], parastr);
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
                    int rows = cmd.ExecuteNonQuery();
                    if (cmdParams.Length > 0)
                    {
                        cmd.Parameters.Clear();
                    }
                    return rows;
                }
                catch (SqlException ex)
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
            using (SqlCommand cmd = new SqlCommand())
            {
                try
                {
                    //存在参数的情况
                    if (cmdParams.Length > 0)
                    {
                        SqlParameter[] parameters = new SqlParameter[cmdParams.Length];
                        //参数下标 从0开始
                        int counter = 0;
                        List<string> textParam = ExtractParam(sqlString);
                        if (textParam.Count != cmdParams.Length)
                        {
                            throw new Exception("SQL语句参数错误");
                        }
                        foreach (var parastr in cmdParams)
                        {

                            parameters[counter] = new SqlParameter(textParam[counter], parastr);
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
                    // ExecuteScalar returns null when there are no rows and DBNull.Value for a SQL
                    // NULL in the first column. Both come back as null, so callers cannot tell the
                    // two apart.
                    if (object.Equals(obj, null) || object.Equals(obj, DBNull.Value))
                    {
                        return null;
                    }
                    else
                    {
                        return obj;
                    }
                }
                catch (SqlException ex)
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
            using (SqlCommand cmd = new SqlCommand())
            {
                SqlDataAdapter command;
                //存在参数的情况
                if (cmdParams.Length > 0)
                {
                    SqlParameter[] parameters = new SqlParameter[cmdParams.Length];
                    //参数下标 从0开始
                    int counter = 0;
                    List<string> textParam = ExtractParam(sqlString);
                    if (textParam.Count != cmdParams.Length)
                    {
                        throw new Exception("SQL语句参数错误");
                    }
                    foreach (var parastr in cmdParams)
                    {

                        parameters[counter] = new SqlParameter(textParam[counter], parastr);
                        counter++;
                    }
                    PrepareCommand(cmd, myConnection, null, sqlString, parameters);
                    command = new SqlDataAdapter(cmd);
                }
                else
                {
                    // With no arguments the adapter builds its own select command from the text
                    // and the connection, so cmd stays empty and the later Clear has nothing to
                    // remove.
                    command = new SqlDataAdapter(sqlString, myConnection);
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
                        // Opening the connection beforehand means Fill leaves it open afterward.
                        // Fill names the result table "ds".
                        command.Fill(dataSet, "ds");
                        cmd.Parameters.Clear();
                    }
                    catch (SqlException ex)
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
            var mc = Regex.Matches(sql, @"@\w+");
            foreach (var item in mc)
            {
                keyCollection.Add(item.ToString());
            }
            return keyCollection;
        }
        /// <summary>
        /// Points cmd at the given connection and text and attaches the parameters. A null value on
        /// an Input or InputOutput parameter becomes DBNull.Value, because ADO.NET treats a null
        /// Value as a parameter that was never supplied.
        /// </summary>
        private static void PrepareCommand(SqlCommand cmd, SqlConnection conn, SqlTransaction trans, string cmdText, SqlParameter[] cmdParms)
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
                foreach (SqlParameter parameter in cmdParms)
                {
                    if ((parameter.Direction == ParameterDirection.InputOutput || parameter.Direction == ParameterDirection.Input) &&
                        (parameter.Value == null))
                    {
                        parameter.Value = DBNull.Value;
                    }
                    // Skipping a name that is already present means a repeated @name keeps the
                    // value of its first occurrence.
                    if (cmd.Parameters.Contains(parameter.ParameterName))
                    {
                        continue;
                    }
                    cmd.Parameters.Add(parameter);
                }
            }
        }

        /// <summary>
        /// paras is a JSON array of argument arrays. For example, [[1,"a"],[2,"b"]] runs the
        /// statement twice, and rows is the sum of both ExecuteNonQuery counts. Text that is not
        /// valid JSON becomes the generic parameter error.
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
            using (SqlCommand cmd = new SqlCommand())
            {
                try
                {
                    if (listParams.Count > 0)
                    {
                        if (myConnection.State != ConnectionState.Open)
                        {
                            myConnection.Open();
                        }
                        // BeginTransaction needs an open connection, which is why the connection
                        // is opened just before it.
                        SqlTransaction mySqlTrans = myConnection.BeginTransaction();
                        try
                        {
                            // Set once before the loop. PrepareCommand receives null for trans, so
                            // it leaves this assignment in place.
                            cmd.Transaction = mySqlTrans;
                            for (int i = 0; i < listParams.Count; i++)
                            {
                                object[] cmdParams = (object[])listParams[i];
                                //存在参数的情况
                                SqlParameter[] parameters = new SqlParameter[cmdParams.Length];
                                //参数下标 从0开始
                                int counter = 0;
                                List<string> textParam = ExtractParam(sqlString);
                                // Every row must match the number of @names in the text. A
                                // mismatch in any row rolls back the rows that already ran.
                                if (textParam.Count != cmdParams.Length)
                                {
                                    throw new Exception("SQL语句参数错误");
                                }
                                foreach (var parastr in cmdParams)
                                {

                                    parameters[counter] = new SqlParameter(textParam[counter], parastr);
                                    counter++;
                                }
                                PrepareCommand(cmd, myConnection, null, sqlString, parameters);
                                if (myConnection.State != ConnectionState.Open)
                                {
                                    myConnection.Open();
                                }
                                rows += cmd.ExecuteNonQuery();
                                // Needed because PrepareCommand skips names that are already
                                // present. Without it, every row would reuse the first row's
                                // values.
                                cmd.Parameters.Clear();
                            }
                            mySqlTrans.Commit();
                        }
                        catch (Exception ex)
                        {
                            // Undoes all earlier rows in the batch before the exception
                            // propagates.
                            mySqlTrans.Rollback();
                            throw ex;
                        }
                    }
                    else
                    {
                        // An empty array runs the statement once with no parameters and no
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
