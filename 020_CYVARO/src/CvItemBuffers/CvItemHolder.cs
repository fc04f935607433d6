/*
 * Holds an array of CVItem results, and the setter stores the array reference it is given.
 */
using System.Windows;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CYVARO.RPA.CV;
using CYVARO.RPA.WinAutomation.CommonUtility;
using static CYVARO.RPA.Windows.UIANode;

namespace CvItemBuffers
{
    internal class CvItemHolder
    {
        public CVItem[] Items
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.items;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.items = value;
            }
        }

        private CVItem[] items;
    }
}
