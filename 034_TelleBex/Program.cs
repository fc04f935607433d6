using HTMLayout;
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceModel.Web;
using TelleBex.Utils;
using ZalnozaErp;

namespace TelleBex
{
  static class Program
  {
    /// <summary>
    /// Hosts IHtmlayout (Htmlayout) at the setting ServiceUrl until Enter. TelleBex runs inside an HTMLayout
    /// application; here the program first plays that application's part: its main window shows the HTML
    /// file of the setting HtmlayoutDocument.
    /// </summary>
    static void Main()
    {
      var log = LogHelper.GetInstance();
      log.Init(AppDomain.CurrentDomain.BaseDirectory);
      var config = log.CConfigFileHelper;
      HTMLayoutApi.HTMLayoutLoadFile(Process.GetCurrentProcess().MainWindowHandle,
        Path.Combine(AppDomain.CurrentDomain.BaseDirectory, config.GetValue("HtmlayoutDocument")));
      using (var host = new WebServiceHost(typeof(Htmlayout), new Uri(config.GetValue("ServiceUrl"))))
      {
        host.Open();
        Console.WriteLine("TelleBex: " + config.GetValue("ServiceUrl"));
        Console.ReadLine();
      }
    }
  }
}
