namespace EVVOTIA.V5.DataUpdate.UI.Properties
{
    /// <summary>
    /// English texts of the messages the program shows without a notification code.
    /// </summary>
    public static class Message_en
    {
        public static string Message_EVVOTIAError
        {
            get { return "An unexpected error occurred in Data Update and it has to close. The details are in its log."; }
        }
    }
}
