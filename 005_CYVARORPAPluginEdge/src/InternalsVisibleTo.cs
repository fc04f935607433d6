using System.Runtime.CompilerServices;

// 024's FireFoxElement and FireFoxExtensionProvider are this plugin's EdgeElement and
// EdgeExtensionProvider, built on FireFox's tab (see 024 src/FireFoxElement.cs); 009's BrowserTab and
// ElementOperations are EdgeTab and EdgeElement on Chrome's connection (see 009 Chrome/).
[assembly: InternalsVisibleTo("CYVARO.RPA.Plugin.Chrome")]
[assembly: InternalsVisibleTo("CYVARO.RPA.Plugin.FireFox")]
