using System.Runtime.CompilerServices;

// 024's FireFoxElement and FireFoxExtensionProvider are this plugin's EdgeElement and
// EdgeExtensionProvider, built on FireFox's tab (see 024 src/FireFoxElement.cs).
[assembly: InternalsVisibleTo("CYVARO.RPA.Plugin.FireFox")]
