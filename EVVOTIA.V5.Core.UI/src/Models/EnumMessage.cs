namespace EVVOTIA.V5.Core.UI.Models
{
    /// <summary>
    /// Message ids the segment manager passes to ShowNotification.
    /// </summary>
    public static class EnumMessage
    {
        public enum MessageKeys
        {
            CONFIRM_DELETE_CONFIRMATION = 34122,
            KEY_UTILITIES_SEGMENTATION_PLEASE_ENTER_NAME = 34130,
            KEY_SEG_NAME_EXISTS = 34131
        }
    }
}
