namespace CYVARO.RPA.Java
{
    /// <summary>
    /// The texts JavaNode logs and shows, and the names of the Java Access Bridge's files, folders and
    /// registry entry it checks and installs (a JDK 8 layout under JAVA_HOME; jabswitch -enable writes
    /// the Accessibility value IsExecution looks for).
    /// </summary>
    internal static class Resources
    {
        internal const string AccessBridgeInitFailed = "Java Access Bridge 初始化失败";
        internal const string AccessBridgeInitialized = "Java Access Bridge 初始化完成";
        internal const string AccessBridgeDisposed = "Java Access Bridge 已释放";
        internal const string AccessBridgeDisposeFailed = "Java Access Bridge 释放失败: ";
        internal const string AccessibleWindowNotFound = "未找到Java窗口";
        internal const string ContextRoleLogPrefix = "Java元素角色: ";
        internal const string WindowHandleLogPrefix = "窗口句柄: ";
        internal const string JvmCountLogPrefix = "JVM数量: ";
        internal const string NodeNotFoundAtPoint = "该位置没有Java元素: ";
        internal const string NotJavaWindowLogPrefix = "不是Java窗口: ";

        internal const string AccessibilityRegistryKey = @"Software\Microsoft\Windows NT\CurrentVersion\Accessibility";
        internal const string AccessBridgeRegistryValue = "oracle_javaaccessbridge";

        internal const string InstallAccessBridgePrompt = "当前Java程序未开启辅助功能支持，是否安装Java Access Bridge？";
        internal const string InstallAccessBridgeCaption = "Java辅助功能";
        internal const string InstallAccessBridgeFinished = "Java Access Bridge 安装完成，请重新启动Java程序。";
        internal const string InstallAccessBridgeFinishedCaption = "Java辅助功能";

        internal const string AppPathVariableName = "JAVA_HOME";
        internal const string AppExecutablePath = @"\jre\bin\java.exe";
        internal const string AccessBridgeInstallerPath = @"\jre\bin\jabswitch.exe";
        internal const string AccessBridgeInstallerArguments = "-enable";
        internal const string JavaSupportFolder = @"\JavaAccessBridge\";

        internal const string SystemTargetFolder1 = @"\System32";
        internal const string SystemTargetFolder2 = @"\SysWOW64";
        internal const string AppTargetFolder1 = @"\jre\bin";
        internal const string AppTargetFolder2 = @"\jre\lib\ext";
        internal const string AppTargetFolder3 = @"\jre\lib";

        internal const string Win64SystemFile1 = "WindowsAccessBridge-64.dll";
        internal const string Win64SystemFile2 = "WindowsAccessBridge-32.dll";
        internal const string App64File1 = "JavaAccessBridge-64.dll";
        internal const string App64File2 = "JAWTAccessBridge-64.dll";
        internal const string App64File3 = "access-bridge-64.jar";
        internal const string App32File1 = "JavaAccessBridge-32.dll";
        internal const string App32File2 = "JAWTAccessBridge-32.dll";
        internal const string App32File3 = "access-bridge-32.jar";
        internal const string Win32SystemFile = "WindowsAccessBridge-32.dll";
        internal const string Win32AppFile1 = "JavaAccessBridge-32.dll";
        internal const string Win32AppFile2 = "JAWTAccessBridge-32.dll";
        internal const string Win32AppFile3 = "access-bridge-32.jar";
        internal const string CommonFile1 = "accessibility.properties";
        internal const string CommonFile2 = "jaccess.jar";
    }
}
