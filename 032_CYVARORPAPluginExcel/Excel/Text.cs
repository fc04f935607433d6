namespace CYVARO.RPA.Plugin.Excel
{
    /// <summary>
    /// 插件的文本：提示信息、分隔符与密码密钥。
    /// 读出的二维数组就是写入命令接受的格式（行分隔 "],["、列分隔 ","）。
    /// </summary>
    internal static class Text
    {
        /// <summary>
        /// 行分隔 must stay equal to 多维数组分隔, and 列分隔 to 多维数组分隔2, or read output can no longer be
        /// written back.
        /// </summary>
        internal const string 行分隔 = "],[";
        internal const string 列分隔 = ",";
        internal const string 多维数组分隔 = "],[";
        internal const string 多维数组分隔2 = ",";
        internal const string 换行符 = "\n";
        internal const string 分隔符 = "\t";
        internal const string XiaoHu = "XiaoHu";
        internal const string 工作表命令排除不支持活动工作表 = "工作表命令不支持活动工作表，请指定工作表名";
        /// <summary>
        /// The message is built as this text, the sheet name, then 工作表命令排除不存在的工作表2; the picture and
        /// new-sheet messages pair up the same way.
        /// </summary>
        internal const string 工作表命令排除不存在的工作表 = "工作表【";
        internal const string 工作表命令排除不存在的工作表2 = "】不存在";
        internal const string 非法的区域地址 = "非法的区域地址";
        internal const string 索引指向的工作表不存在 = "索引指向的工作表不存在";
        internal const string 宿主不支持 = "当前宿主不支持该操作";
        internal const string 区域类型不合法 = "区域类型不合法";
        /// <summary>
        /// Starts with a space so it can follow the file path directly.
        /// </summary>
        internal const string 由于已经存在故无法创建工作簿 = " 已经存在，故无法创建工作簿";
        internal const string 由于文件不存在无法打开工作簿 = " 不存在，无法打开工作簿";
        internal const string 插入工作表新表名 = "新表名【";
        internal const string 插入工作表已经存在故无法重复添加 = "】已经存在，无法重复添加";
        internal const string 重命名工作表新表名不可为空 = "新表名不可为空";
        internal const string 复制工作表新表名不可为空 = "副本表名不可为空";
        internal const string 索引不可小于1 = "索引不可小于1";
        internal const string 图片命令并不存在的图片 = "图片【";
        internal const string 图片命令并不存在的图片2 = "】不存在";
        internal const string 复制区域命令不合法 = "复制区域的方式不合法";
        internal const string 没有将区域复制无法粘贴 = "没有复制区域，无法粘贴";
        internal const string 非界面操作不支持执行宏 = "无界面模式不支持执行宏";
        internal const string 非界面操作不支持自动填充 = "无界面模式不支持自动填充";
    }
}
