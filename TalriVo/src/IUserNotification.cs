using System;
using System.Runtime.InteropServices;

namespace EVVOTIA.V5.Core.Api.Core
{
    /// <summary>
    /// What the native XLL asks of the add-in (UserNotification, which it creates through COM):
    /// messages and their texts, the status bar, the definition of a specification, the choice of
    /// procedures to refresh, the WLTP data refresh and statistics.
    /// </summary>
    [ComVisible(true)]
    [Guid("5B0C6E52-7D3A-4E0B-9A55-2C3F1E8D4A71")]
    public interface IUserNotification
    {
        int ShowMessage(IntPtr parent, int messageId, string[] messageParameters);

        string GetNotificationText(int messageId, string[] messageParameters);

        void SetStatusMessage(int messageId, string[] messageParameters);

        void DisplayDefOfSpecsDetails(short sLangId, int iDataType, int iCatId, int iItemId, int iAttribId);

        bool ShowRefreshProcedures(bool disableSelection, ref bool runQuery, string[] procedures, ref bool[] selection);

        void RefreshWLTPData(bool showUi);

        void AddStats(string key, string[] exData);
    }
}
