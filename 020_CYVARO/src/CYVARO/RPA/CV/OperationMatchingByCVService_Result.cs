/*
 * Holds a matching result as a jagged int array of four slots. The constructor creates the slots,
 * each null until the setter replaces the array or code fills the slots.
 */
using System.Windows;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CYVARO.RPA.CV
{
    public class OperationMatchingByCVService_Result
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public OperationMatchingByCVService_Result()
        {
            // The four slots hold null until they are filled, so code that reads result[i] must
            // check for null.
            this.result = new int[4][];
        }

        public int[][] result
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.resultValues;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.resultValues = value;
            }
        }

        private int[][] resultValues;
    }
}
