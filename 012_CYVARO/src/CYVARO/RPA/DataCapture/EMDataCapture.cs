namespace CYVARO.RPA.DataCapture
{
    /// <summary>
    /// 操作类型：1 配置；2 采集 (DataCaptureForm's nType).
    /// </summary>
    public enum EMDataCaptureFuncs
    {
        MD_DATA_CAPTURE_CONFIG = 1,
        MD_DATA_CAPTURE_DATA_CAPTURE = 2,
    }

    /// <summary>
    /// Error codes put in the "code" of a returned error (14 no script, 19 page gone, 20 stopped, 28 page
    /// not on screen and 33 a page's final message are the numbers the callers write as literals).
    /// </summary>
    public enum EMDataCaptureLogMessageType
    {
        MD_DATA_CAPTURE_GET_DOCUMENT_FAIL = 8,
        MD_DATA_CAPTURE_EXCEPTION = 9,
        MD_DATA_CAPTURE_COMMUNICATE = 10,
    }
}
