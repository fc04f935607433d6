/*
 * Gives a message outcome two values: failure is zero and success is one.
 */
namespace CYVARO.RPA.AdminTransfer
{
    public enum MessageStatusType
    {
        /// <summary>
        /// Being zero, this is also the value of any unassigned or default status.
        /// </summary>
        FAIL_STATUS = 0,
        SUCCESS_STATUS = 1
    }
}
