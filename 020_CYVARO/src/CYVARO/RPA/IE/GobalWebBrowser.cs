/*
 * Static flags and the current MSHTML document references, kept static so every caller in the
 * process shares them.
 */
using System.Runtime.CompilerServices;

using MSHTML;

namespace CYVARO.RPA.IE
{
	public class GobalWebBrowser
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public GobalWebBrowser()
		{
		}

		public static bool gbMove = true;

		public static bool gbRelative;

		public static bool gbSystemMessage;

		public static HTMLDocument ghtmlDoc;

		public static IHTMLDocument2 ghtmlDoc2;
	}
}
