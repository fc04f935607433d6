// DbSdk, the Database plugin's entry class, moved here whole from the file that held
// CursorPositionForm and DataCaptureSDK, so that the plugin builds it without them.
namespace CYVARO.RPA
{
    using System;

    using CYVARO.RPA.WinAutomation.CommonUtility;
    using CYVARO.RPA.Database;

	/// <summary>
	/// Database class.
	/// </summary>
	public class DbSdk
	{ 
        /// <summary>
        /// 测试数据库连接
        /// </summary>
		public string TestDbConnection(int dbtype, string connectStr)
		{
            // Every DbSdk method returns status 1 on success, or status 0 with the exception
            // message. All exceptions are caught and logged.
            var jMessage = new JMessage();
            jMessage.status = 1;
		   try
		   {
                // Casting an int to an enum does no range check, so any dbtype value is passed
                // through as is.
                DbHelper.Instance.TestDbConnection((EmDbType)dbtype, connectStr);
            }
            catch (Exception ex)
            {
                jMessage.status = 0;
                jMessage.message = ex.Message;
                NLogger.Default.Error(ex);
            }
            return JsonHelper.JsonByNewtonJson(jMessage);
        }

        /// <summary>
        /// 创建数据库连接
        /// </summary>
		public string CreateDbConnection(int dbtype, string connectStr)
		{
            var jMessage = new JMessage();
            jMessage.status = 1;
            try
            {
                var connectionID = DbHelper.Instance.CreateDbConnection((EmDbType)dbtype, connectStr);
                // The returned identifier is the handle that the other methods take as
                // connectionID.
                jMessage.info = connectionID;
            }
            catch (Exception ex)
            {
                jMessage.status = 0;
                jMessage.message = ex.Message;
                NLogger.Default.Error(ex);
            }
            return JsonHelper.JsonByNewtonJson(jMessage);
        }

        /// <summary>
        /// 关闭数据库连接
        /// </summary>
		public string CloseConnection(string connectionID)
		{
            var jMessage = new JMessage();
            jMessage.status = 1;
            try
            {
                 DbHelper.Instance.CloseConnection(connectionID);
            }
            catch (Exception ex)
            {
                jMessage.status = 0;
                jMessage.message = ex.Message;
                NLogger.Default.Error(ex);
            }
            return JsonHelper.JsonByNewtonJson(jMessage);
        }

        /// <summary>
        ///  执行非查询
        /// </summary>
		public string ExecuteSql(string connectionID, string sql, string paras)
		{
            var jMessage = new JMessage();
            jMessage.status = 1;
            try
            {
                var resultLine =DbHelper.Instance.ExecuteSql(connectionID, sql, paras);

                // info carries the result as text, not as a number.
                jMessage.info = resultLine.ToString();
            }
            catch (Exception ex)
            {
                jMessage.status = 0;
                jMessage.message = ex.Message;
                NLogger.Default.Error(ex);
            }
            return JsonHelper.JsonByNewtonJson(jMessage);
        }

        /// <summary>
        ///  批量执行非查询
        /// </summary>
		public string BatchExecuteSql(string connectionID, string sql, string paras)
		{
            var jMessage = new JMessage();
            jMessage.status = 1;
            try
            {
                var resultLine = DbHelper.Instance.BatchExecuteSql(connectionID, sql, paras);

                jMessage.info = resultLine.ToString();
            }
            catch (Exception ex)
            {
                jMessage.status = 0;
                jMessage.message = ex.Message;
                NLogger.Default.Error(ex);
            }
            return JsonHelper.JsonByNewtonJson(jMessage);
        }

        /// <summary>
        /// 返回第一行
        /// </summary>
        public string QuerySingle(string connectionID, string sql, string paras, int showdic)
		{
            var jMessage = new JMessage();
            jMessage.status = 1;
            try
            {
                // Any non-zero showdic counts as true.
                bool bshowdic = showdic==0? false :true;
                var resultJSON = DbHelper.Instance.QuerySingle(connectionID, sql, paras, bshowdic);

                jMessage.info = resultJSON;
            }
            catch (Exception ex)
            {
                jMessage.status = 0;
                jMessage.message = ex.Message;
                NLogger.Default.Error(ex);
            }
            return JsonHelper.JsonByNewtonJson(jMessage);
        }

        /// <summary>
        /// 返回所有的数据集
        /// </summary>
		public string QueryAll(string connectionID, string sql, string paras,int showdic)
		{
            var jMessage = new JMessage();
            jMessage.status = 1;
            try
            {
                bool bshowdic = showdic == 0 ? false : true;
                var resultJSON = DbHelper.Instance.QueryAll(connectionID, sql, paras, bshowdic);

                jMessage.info = resultJSON;
            }
            catch (Exception ex)
            {
                jMessage.status = 0;
                jMessage.message = ex.Message;
                NLogger.Default.Error(ex);
            }
            return JsonHelper.JsonByNewtonJson(jMessage);
        }

    }
}
