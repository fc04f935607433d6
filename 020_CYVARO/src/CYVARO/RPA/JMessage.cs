/*
 * Serializable carrier for a status code, a message and an info string, each exposed through a
 * plain get/set property with no checks.
 */
using System.Runtime.CompilerServices;





namespace CYVARO.RPA
{
    [System.Serializable]
    public class JMessage
    {
        
        /// <summary>
        /// Status is 1 until a caller sets it.
        /// </summary>
        private int _status = 1;

        /// <summary>
        /// Both strings start empty rather than null, so a fresh instance serializes with values
        /// present; a setter can still store null.
        /// </summary>
        private string _message = "";

        private string _info = "";

        public int status
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._status;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._status = value;
            }
        }

        public string message
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._message;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._message = value;
            }
        }

        public string info
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._info;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._info = value;
            }
        }


    }
}
