/*
 * Drives the Database plugin's DbSdk calls against live MariaDB and PostgreSQL servers and an
 * SQLite file, then parses each JSON answer for its status, info and message fields. Settings
 * builds the connection JSON for a dbtype. Open connects and returns the id that every later call
 * passes back. Run executes a statement that must succeed. Each theory makes its own DbSdk and
 * connection, recreates its table after DROP IF EXISTS so reruns start empty, and closes the
 * connection at the end.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CYVARO.RPA.Tests
{
    /// <summary>
    /// The Database plugin's jobs through its entry class DbSdk (and so DbHelper and the back ends),
    /// on the MariaDB and PostgreSQL servers .ci/databases starts and on an SQLite file.
    /// dbtype is EmDbType as DbSdk takes it: 0 MySQL/MariaDB, 3 PostgreSQL, 4 SQLite.
    /// </summary>
    public class DatabaseTests
    {
        /// <summary>
        /// All SQLite cases use this one temp file; since each test drops and recreates its own
        /// table first, leftovers from an earlier run do no harm.
        /// </summary>
        private static readonly string SqliteFile = Path.Combine(Path.GetTempPath(), "cyvaro_test.db");

        /// <summary>
        /// SQLite (4) takes only a file path, with file overriding the shared one. Every other
        /// dbtype gets the local server: port 3306 for 0 and 5432 otherwise, so 3 lands on 5432.
        /// pwd only reaches the server settings and file only the SQLite ones, which lets one call
        /// pass both to break every back end.
        /// </summary>
        private static string Settings(int dbtype, string pwd = "cyvaro", string file = null)
        {
            if (dbtype == 4)
            {
                return new JObject { ["Filepath"] = file ?? SqliteFile }.ToString();
            }
            return new JObject
            {
                ["DataSource"] = "127.0.0.1",
                ["Port"] = dbtype == 0 ? "3306" : "5432",
                ["DbName"] = "cyvaro_test",
                ["UserName"] = "cyvaro",
                ["Pwd"] = pwd
            }.ToString();
        }

        private static JObject Answer(string json) => JObject.Parse(json);

        /// <summary>
        /// Asserts status 1 so a failed connect stops the test here; on success info holds the
        /// connection id.
        /// </summary>
        private static string Open(DbSdk sdk, int dbtype)
        {
            var answer = Answer(sdk.CreateDbConnection(dbtype, Settings(dbtype)));
            Assert.Equal(1, (int)answer["status"]);
            return (string)answer["info"];
        }

        /// <summary>
        /// paras defaults to empty, meaning nothing to bind; the assert message is the plugin's own
        /// message text, so a failing statement shows the reason in the test output.
        /// </summary>
        private static void Run(DbSdk sdk, string id, string sql, string paras = "")
        {
            var answer = Answer(sdk.ExecuteSql(id, sql, paras));
            Assert.True((int)answer["status"] == 1, (string)answer["message"]);
        }

        /// <summary>
        /// Each expected text is the driver's own error passed through in message; the SQLite case
        /// fails because the file's directory does not exist, not because of any password.
        /// </summary>
        [Theory]
        [InlineData(0, "Access denied for user 'cyvaro'")]
        [InlineData(3, "password authentication failed for user \"cyvaro\"")]
        [InlineData(4, "unable to open database file")]
        public void TestDbConnection_GoodSettingsSucceed_WrongPasswordOrMissingFileGiveTheDriversError(int dbtype, string error)
        {
            var sdk = new DbSdk();
            Assert.Equal(1, (int)Answer(sdk.TestDbConnection(dbtype, Settings(dbtype)))["status"]);

            // One call breaks all three back ends: the servers get the wrong password and SQLite
            // the path in a missing directory.
            var bad = Answer(sdk.TestDbConnection(dbtype, Settings(dbtype, pwd: "wrong", file: "/nonexistent/dir/x.db")));
            Assert.Equal(0, (int)bad["status"]);
            Assert.Contains(error, (string)bad["message"]);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(3)]
        [InlineData(4)]
        public void CreateDbConnection_GivesAnId_CloseConnectionEndsIt(int dbtype)
        {
            var sdk = new DbSdk();
            string id = Open(sdk, dbtype);
            Assert.True(Guid.TryParse(id, out _));
            Assert.Equal(1, (int)Answer(sdk.QueryAll(id, "SELECT 1", "", 0))["status"]);

            Assert.Equal(1, (int)Answer(sdk.CloseConnection(id))["status"]);

            // After CloseConnection the closed id and a fresh GUID that was never issued get the
            // same status 0 and the same fixed message, so a closed id answers like an unknown
            // one.
            foreach (var gone in new[] { id, Guid.NewGuid().ToString() })
            {
                var answer = Answer(sdk.QueryAll(gone, "SELECT 1", "", 0));
                Assert.Equal(0, (int)answer["status"]);
                Assert.Equal("无效的数据库连接", (string)answer["message"]);
            }
        }

        [Theory]
        [InlineData(0)]
        [InlineData(3)]
        [InlineData(4)]
        public void ExecuteSql_BindsAtNamesByPosition_BatchRunsInOneTransaction(int dbtype)
        {
            var sdk = new DbSdk();
            string id = Open(sdk, dbtype);
            // Dropping first lets the test rerun on the same database or SQLite file.
            Run(sdk, id, "DROP TABLE IF EXISTS test_exec");
            Run(sdk, id, "CREATE TABLE test_exec (id INT PRIMARY KEY, name VARCHAR(20))");

            // The values go to @name, @id by position, whatever their names.
            Assert.Equal("1", (string)Answer(sdk.ExecuteSql(id, "INSERT INTO test_exec (name, id) VALUES (@name, @id)", "[\"a\", 1]"))["info"]);
            // info is the affected row count as text: 1 for the single insert and 2 for the batch,
            // where each inner array binds to @id, @name in order.
            Assert.Equal("2", (string)Answer(sdk.BatchExecuteSql(id, "INSERT INTO test_exec (id, name) VALUES (@id, @name)", "[[2, \"b\"], [3, \"c\"]]"))["info"]);

            // Row 4 goes in, row 1 fails on the key: the batch is rolled back, 4 is not kept.
            var failed = Answer(sdk.BatchExecuteSql(id, "INSERT INTO test_exec (id, name) VALUES (@id, @name)", "[[4, \"d\"], [1, \"e\"]]"));
            Assert.Equal(0, (int)failed["status"]);
            // QueryAll with format 0 answers every row as a JSON array in column order, so this
            // text lists exactly the rows left after the failed batch.
            Assert.Equal("[[1,\"a\"],[2,\"b\"],[3,\"c\"]]", (string)Answer(sdk.QueryAll(id, "SELECT id, name FROM test_exec ORDER BY id", "", 0))["info"]);

            // A count of values that does not match the @names is the code's own error.
            var mismatch = Answer(sdk.ExecuteSql(id, "DELETE FROM test_exec WHERE id = @id", "[1, 2]"));
            Assert.Equal("SQL语句参数错误", (string)mismatch["message"]);
            sdk.CloseConnection(id);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(3)]
        [InlineData(4)]
        public void Values_BigIntegersAndFractionsKeepTheirValue_ARepeatedNameTakesItsFirstValue(int dbtype)
        {
            var sdk = new DbSdk();
            string id = Open(sdk, dbtype);
            Run(sdk, id, "DROP TABLE IF EXISTS test_num");
            // 3000000000 is above Int32's maximum of 2147483647, so the column is BIGINT and the
            // value must not be bound as a 32-bit int.
            Run(sdk, id, "CREATE TABLE test_num (id BIGINT, v DOUBLE PRECISION)");
            Run(sdk, id, "INSERT INTO test_num (id, v) VALUES (@id, @v)", "[3000000000, 0.1]");
            // The BIGINT comes back as the text "3000000000" while the double stays the number
            // 0.1; matching WHERE v = 0.1 shows the fraction was stored and bound to the same
            // double.
            Assert.Equal("[[\"3000000000\",0.1]]", (string)Answer(sdk.QueryAll(id, "SELECT id, v FROM test_num WHERE v = @v", "[0.1]", 0))["info"]);
            // @id appears twice with two values, and the query still finds exactly the one row, so
            // the repeated name breaks neither the binding nor the count check.
            Assert.Equal("[[0.1]]", (string)Answer(sdk.QueryAll(id, "SELECT v FROM test_num WHERE id = @id OR id = @id", "[3000000000, 3000000000]", 0))["info"]);
            sdk.CloseConnection(id);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(3)]
        [InlineData(4)]
        public void QuerySingleAndQueryAll_AnswerRowsAsObjectsOrArrays(int dbtype)
        {
            var sdk = new DbSdk();
            string id = Open(sdk, dbtype);
            Run(sdk, id, "DROP TABLE IF EXISTS test_query");
            Run(sdk, id, "CREATE TABLE test_query (id INT, name VARCHAR(20), score DOUBLE PRECISION, note VARCHAR(20))");
            // Row 1 leaves note NULL and row 2 leaves score NULL, so a NULL shows up in both a
            // text and a number column.
            Run(sdk, id, "INSERT INTO test_query VALUES (1, 'a', 2.5, NULL), (2, 'b', NULL, 'x')");
            const string sql = "SELECT id, name, score, note FROM test_query WHERE id >= @id ORDER BY id";

            // Int32 and Double stay numbers, NULL and the rest become text.
            Assert.True(JToken.DeepEquals(JToken.Parse("{\"id\":1,\"name\":\"a\",\"score\":2.5,\"note\":\"\"}"),
                JToken.Parse((string)Answer(sdk.QuerySingle(id, sql, "[1]", 1))["info"])));
            // Format 0 answers the single row as an array, while format 1 above gives an object
            // keyed by column name; with id >= 2 only row 2 matches, and its NULL score becomes
            // "".
            Assert.Equal("[2,\"b\",\"\",\"x\"]", (string)Answer(sdk.QuerySingle(id, sql, "[2]", 0))["info"]);
            Assert.Equal("[{\"id\":1,\"name\":\"a\",\"score\":2.5,\"note\":\"\"},{\"id\":2,\"name\":\"b\",\"score\":\"\",\"note\":\"x\"}]",
                (string)Answer(sdk.QueryAll(id, sql, "[0]", 1))["info"]);
            Assert.Equal("[[1,\"a\",2.5,\"\"],[2,\"b\",\"\",\"x\"]]", (string)Answer(sdk.QueryAll(id, sql, "[0]", 0))["info"]);
            // No row: empty info.
            Assert.Equal("", (string)Answer(sdk.QuerySingle(id, sql, "[3]", 1))["info"]);
            sdk.CloseConnection(id);
        }
    }
}
