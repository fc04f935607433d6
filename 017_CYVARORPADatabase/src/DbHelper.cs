/*
 * Keeps open database connections behind string IDs so that callers pass an ID rather than a
 * connection object. CreateDbConnection picks a database class from the EmDbType, lets it open a
 * connection and return an ID, and stores the object under that ID in a static dictionary shared
 * by every DbHelper. ExecuteSql, QuerySingle and QueryAll look the ID up, turn a JSON array text
 * into positional parameter values and call the stored object. QuerySingle and QueryAll also turn
 * the first result table into JSON text. BatchExecuteSql passes its raw parameter text straight to
 * the stored object. CloseConnection closes the object and drops its entry, and after that the ID
 * is rejected as an invalid connection.
 */
using CYVARO.RPA.WinAutomation.CommonUtility;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;

namespace CYVARO.RPA.Database
{
    public class DbHelper
    {
        /// <summary>
        /// Maps each ID returned by an IDatabase's CreateDbConnection to that object. Because the
        /// field is static, entries added through Instance are also seen by any other DbHelper
        /// object, and they stay here until CloseConnection removes them.
        /// </summary>
        private static Dictionary<string, IDatabase> dbList = new Dictionary<string, IDatabase>();
        /// <summary>
        /// A ready-made instance for callers. All state is in the static dbList, so a separately
        /// constructed DbHelper works on the same connections.
        /// </summary>
        public static readonly DbHelper Instance = new DbHelper();

        /// <summary>
        /// 测试服务器连接
        /// </summary>
        /// <param name="dbtype"></param>
        /// <param name="connectStr"></param>
        /// <returns></returns>
        public bool TestDbConnection(EmDbType dbtype, string connectStr)
        {
            IDatabase dbbase = null;
            try
            {
                // Each EmDbType member has a case. An int outside the enum (DbSdk casts without a
                // check) leaves dbbase null, and the call below then throws a NullReferenceException.
                switch (dbtype)
                {
                    case EmDbType.MYSQL:
                        dbbase = new DbMySQL();
                        break;
                    case EmDbType.ORACLA:
                        dbbase = new DbOracle();
                        break;
                    case EmDbType.PGSQL:
                        dbbase = new DbPgSQL();
                        break;
                    case EmDbType.SQLITE:
                        dbbase = new DbSqlite();
                        break;
                    case EmDbType.SQLSERVER:
                        dbbase = new DbSqlServer();
                        break;
                    case EmDbType.DB2:
                        dbbase = new Db2();
                        break;
                    case EmDbType.ACCESS:
                        dbbase = new DbAccess();
                        break;
                }
                // The database object used for the test is never put into dbList, so a test leaves
                // the cached connections unchanged. Its result or its exception goes straight to
                // the caller.
                return dbbase.TestConnection(connectStr);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 创建数据库连接
        /// </summary>
        /// <param name="dbtype"></param>
        /// <param name="connectStr"></param>
        /// <returns></returns>
        public string CreateDbConnection(EmDbType dbtype, string connectStr)
        {
            IDatabase dbbase = null;
            try
            {
                switch (dbtype)
                {
                    case EmDbType.MYSQL:
                        dbbase = new DbMySQL();
                        break;
                    case EmDbType.ORACLA:
                        dbbase = new DbOracle();
                        break;
                    case EmDbType.PGSQL:
                        dbbase = new DbPgSQL();
                        break;
                    case EmDbType.SQLITE:
                        dbbase = new DbSqlite();
                        break;
                    case EmDbType.SQLSERVER:
                        dbbase = new DbSqlServer();
                        break;
                    case EmDbType.DB2:
                        dbbase = new Db2();
                        break;
                    case EmDbType.ACCESS:
                        dbbase = new DbAccess();
                        break;
                }
                // The backend opens its connection and returns the ID. If opening throws, the
                // exception reaches the caller before AddToCache runs, so no entry is made.
                var connectionID = dbbase.CreateDbConnection(connectStr);
                // From here on the ID is the caller's only handle, and the object stays reachable
                // through dbList until CloseConnection.
                AddToCache(connectionID, dbbase);
                return connectionID;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 关闭数据库连接
        /// </summary>
        /// <param name="connectionID"></param>
        public void CloseConnection(string connectionID)
        {
            try
            {
                // An unknown or already removed ID has no effect. A null ID makes ContainsKey
                // throw ArgumentNullException.
                if (dbList.ContainsKey(connectionID))
                {
                    dbList[connectionID].CloseConntection();
                    // Removal comes after CloseConntection, so if closing throws, the entry stays
                    // and the ID still resolves.
                    dbList.Remove(connectionID);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 执行SQL语句
        /// </summary>
        /// <param name="connectionID"></param>
        /// <param name="sql"></param>
        /// <param name="paras"></param>
        /// <returns></returns>
        public int ExecuteSql(string connectionID, string sql, string paras)
        {
            int result = 0;
            // The ID is checked before paras is parsed, so an unknown ID fails with the
            // invalid-connection exception whatever paras contains.
            if (dbList.ContainsKey(connectionID))
            {
                try
                {
                    var db = dbList[connectionID];
                    ////解析参数
                    JArray parasArray = (JArray)JsonHelper.JsonDesByNewtonJson(paras);
                    // Starts as a zero-length array, so a null parse still passes a valid empty
                    // array to the backend.
                    object[] paramArray = new object[] { };
                    if (parasArray != null)
                    {
                        paramArray = new object[parasArray.Count];
                        for (int i = 0; i < parasArray.Count; i++)
                        {
                            // Each JSON token is mapped to one CLR type. For example, [1, "a",
                            // 2.5] becomes { Int32 1, "a", Double 2.5 }; an integer outside the
                            // Int32 range is passed as Int64. Null, object and array elements are
                            // rejected by the default case.
                            switch (parasArray[i].Type)
                            {
                                case JTokenType.String: paramArray[i] = parasArray[i].ToObject<String>(); break;
                                case JTokenType.Integer: paramArray[i] = IntegerParameter(parasArray[i]); break;
                                case JTokenType.Float: paramArray[i] = parasArray[i].ToObject<Double>(); break;
                                case JTokenType.Boolean: paramArray[i] = parasArray[i].ToObject<Boolean>(); break;
                                case JTokenType.Bytes: paramArray[i] = parasArray[i].ToObject<Byte>(); break;
                                default: throw new Exception("不支持的入参类型");
                            }
                        }
                    }
                    // Both branches pass an array. With zero elements DbMySQL skips parameter
                    // binding and runs the SQL text as it is.
                    if (paramArray.Length > 0)
                    {
                        result = db.ExecuteSql(sql, paramArray);
                    }
                    else
                    {
                        result = db.ExecuteSql(sql, new object[0] { });
                    }
                    return result;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            else
            {
                throw new Exception("无效的数据库连接");
            }
        }

        /// <summary>
        /// 批量执行SQL语句
        /// </summary>
        /// <param name="connectionID"></param>
        /// <param name="sql"></param>
        /// <param name="paras"></param>
        /// <returns></returns>
        public int BatchExecuteSql(string connectionID, string sql, string paras)
        {
            int result = 0;
            if (dbList.ContainsKey(connectionID))
            {
                try
                {
                    // Unlike ExecuteSql, paras is not parsed here. For DbMySQL it must be a JSON
                    // list of arrays, one per execution, and the result is the sum of the
                    // affected-row counts.
                    result = dbList[connectionID].BatchExecuteSql(sql, paras);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            else
            {
                throw new Exception("无效的数据库连接");
            }
            return result;
        }

        /// <summary>
        /// 执行查询SQL语句
        /// </summary>
        /// <param name="connectionID"></param>
        /// <param name="sql"></param>
        /// <param name="paras"></param>
        /// <returns></returns>
        public String QuerySingle(string connectionID, string sql, string paras, bool showdic)
        {
            // showdic selects the output shape. True gives a JSON object keyed by column name;
            // false gives a JSON array of the values in column order. Example: a row with id=3 and
            // name='a' becomes an object with "id": 3 and "name": "a", or [3,"a"].
            if (dbList.ContainsKey(connectionID))
            {
                try
                {
                    var db = dbList[connectionID];
                    ////解析参数
                    JArray parasArray = (JArray)JsonHelper.JsonDesByNewtonJson(paras);
                    object[] paramArray = new object[] { };
                    if (parasArray != null)
                    {
                        paramArray = new object[parasArray.Count];
                        for (int i = 0; i < parasArray.Count; i++)
                        {
                            switch (parasArray[i].Type)
                            {
                                case JTokenType.String: paramArray[i] = parasArray[i].ToObject<String>(); break;
                                case JTokenType.Integer: paramArray[i] = IntegerParameter(parasArray[i]); break;
                                case JTokenType.Float: paramArray[i] = parasArray[i].ToObject<Double>(); break;
                                case JTokenType.Boolean: paramArray[i] = parasArray[i].ToObject<Boolean>(); break;
                                case JTokenType.Bytes: paramArray[i] = parasArray[i].ToObject<Byte>(); break;
                                default: throw new Exception("不支持的入参类型");
                            }
                        }
                    }
                    DataSet ds = null;
                    ds = db.Query(sql, paramArray);
                    // Only the first table is read, and only its first row; any further rows are
                    // ignored.
                    if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        DataRow dr = ds.Tables[0].Rows[0];
                        if (showdic)
                        {
                            JObject jobj = new JObject();
                            foreach (var column in ds.Tables[0].Columns)
                            {
                                DataColumn dc = column as DataColumn;
                                // Only Int32 and Double values stay numbers in the JSON. Every
                                // other type becomes its ToString() text, including Int64, decimal
                                // and dates. Example: a BIGINT 5 appears as "5", and a DBNull
                                // column appears as an empty string.
                                if (dr[dc.ColumnName] is int)
                                {
                                    jobj.Add(dc.ColumnName, int.Parse(dr[dc.ColumnName].ToString()));
                                }
                                else if (dr[dc.ColumnName] is Double)
                                {
                                    jobj.Add(dc.ColumnName, Double.Parse(dr[dc.ColumnName].ToString()));
                                }
                                else
                                {
                                    jobj.Add(dc.ColumnName, dr[dc.ColumnName].ToString());
                                }
                            }
                            // JObject.ToString() writes indented JSON.
                            return jobj.ToString();
                        }
                        else
                        {
                            object[] columndata = new object[ds.Tables[0].Columns.Count];
                            for (int i = 0; i < ds.Tables[0].Columns.Count; i++)
                            {
                                if (dr[i] is int)
                                {
                                    columndata[i] = int.Parse(dr[i].ToString());
                                }
                                else if (dr[i] is Double)
                                {
                                    columndata[i] = Double.Parse(dr[i].ToString());
                                }
                                else
                                {
                                    columndata[i] = dr[i].ToString();
                                }
                            }
                            // The array path goes through the JsonHelper serializer instead of
                            // JObject.ToString().
                            return JsonHelper.JsonByNewtonJson(columndata);
                        }
                    }
                    // Reached when the query returned no table or no rows, so the caller gets an
                    // empty string rather than JSON.
                    return String.Empty;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            else
            {
                throw new Exception("无效的数据库连接");
            }
        }

        /// <summary>
        /// 全部执行查询SQL语句
        /// </summary>
        /// <param name="connectionID"></param>
        /// <param name="sql"></param>
        /// <param name="paras"></param>
        /// <returns></returns>
        public String QueryAll(string connectionID, string sql, string paras, bool showdic)
        {
            // Works like QuerySingle, but every row of the first table goes into the result.
            if (dbList.ContainsKey(connectionID))
            {
                try
                {
                    var db = dbList[connectionID];
                    ////解析参数
                    JArray parasArray = (JArray)JsonHelper.JsonDesByNewtonJson(paras);
                    object[] paramArray = new object[] { };
                    if (parasArray != null)
                    {
                        paramArray = new object[parasArray.Count];
                        for (int i = 0; i < parasArray.Count; i++)
                        {
                            switch (parasArray[i].Type)
                            {
                                case JTokenType.String: paramArray[i] = parasArray[i].ToObject<String>(); break;
                                case JTokenType.Integer: paramArray[i] = IntegerParameter(parasArray[i]); break;
                                case JTokenType.Float: paramArray[i] = parasArray[i].ToObject<Double>(); break;
                                case JTokenType.Boolean: paramArray[i] = parasArray[i].ToObject<Boolean>(); break;
                                case JTokenType.Bytes: paramArray[i] = parasArray[i].ToObject<Byte>(); break;
                                default: throw new Exception("不支持的入参类型");
                            }
                        }
                    }
                    DataSet ds = null;
                    ds = db.Query(sql, paramArray);
                    // With no table or no rows the method skips to the empty-string return below.
                    if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        // showdic is the same for every row, so only one of these two lists is
                        // filled, and only that list is serialized.
                        List<JObject> DataList = new List<JObject>();
                        List<Object[]> columnDataList = new List<object[]>();
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            if (showdic)
                            {
                                JObject jobj = new JObject();
                                foreach (var column in ds.Tables[0].Columns)
                                {
                                    DataColumn dc = column as DataColumn;
                                    // Same value mapping as in QuerySingle: Int32 and Double stay
                                    // numeric, and anything else becomes its ToString() text.
                                    if (dr[dc.ColumnName] is int)
                                    {
                                        jobj.Add(dc.ColumnName, int.Parse(dr[dc.ColumnName].ToString()));
                                    }
                                    else if (dr[dc.ColumnName] is Double)
                                    {
                                        jobj.Add(dc.ColumnName, Double.Parse(dr[dc.ColumnName].ToString()));
                                    }
                                    else
                                    {
                                        jobj.Add(dc.ColumnName, dr[dc.ColumnName].ToString());
                                    }
                                }
                                DataList.Add(jobj);
                            }
                            else
                            {
                                object[] columndata = new object[ds.Tables[0].Columns.Count];
                                for (int i = 0; i < ds.Tables[0].Columns.Count; i++)
                                {
                                    if (dr[i] is int)
                                    {
                                        columndata[i] = int.Parse(dr[i].ToString());
                                    }
                                    else if (dr[i] is Double)
                                    {
                                        columndata[i] = Double.Parse(dr[i].ToString());
                                    }
                                    else
                                    {
                                        columndata[i] = dr[i].ToString();
                                    }
                                }
                                columnDataList.Add(columndata);
                            }
                        }
                        // Example with two rows: true gives an array of objects such as
                        // [{"id":1,...},{"id":2,...}]; false gives an array of arrays such as
                        // [[1,"a"],[2,"b"]].
                        if (showdic)
                        {
                            return JsonHelper.JsonByNewtonJson(DataList);
                        }
                        else
                        {
                            return JsonHelper.JsonByNewtonJson(columnDataList);
                        }
                    }
                    // No table or no rows gives an empty string, not an empty JSON array.
                    return String.Empty;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            else
            {
                throw new Exception("无效的数据库连接");
            }
        }

        /// <summary>An integer value as Int32 when it fits, else as Int64.</summary>
        private static object IntegerParameter(JToken token)
        {
            // Example: 42 fits and is returned as Int32 42, while 3000000000 is above
            // Int32.MaxValue (2147483647) and stays an Int64.
            long integer = token.ToObject<Int64>();
            return integer >= Int32.MinValue && integer <= Int32.MaxValue ? (object)(Int32)integer : integer;
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException when the ID is already a key, so an ID must not
        /// be added again while its entry exists.
        /// </summary>
        private void AddToCache(string id, IDatabase db)
        {
            dbList.Add(id, db);
        }
    }
}
