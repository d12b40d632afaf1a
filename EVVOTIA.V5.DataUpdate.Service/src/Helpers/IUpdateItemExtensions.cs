/*
 * Converts an IUpdateItem into the shared DatabaseUpdate model and its file info, returning null
 * for missing input instead of throwing.
 */
using EVVOTIA.V5.DataUpdate.Service.Controller;
using EVVOTIA.V5.DataUpdate.Shared;
using EVVOTIA.V5.Shared.Model;
using System.IO;

namespace EVVOTIA.V5.DataUpdate.Service.Helpers
{
    public static class IUpdateItemExtensions
    {
        public static DatabaseUpdate ToDatabaseUpdate(this IUpdateItem update, string databaseCode, ICountryManager countryManager)
        {
            if (update == null || countryManager == null)
            {
                return null;
            }

            // Database details come from the passed database code, while the country is looked up
            // from the item's own CountryCode.
            var info = DatabaseInfo.Parse(databaseCode, countryManager);

            var dbUpdate = new DatabaseUpdate
            {
                DatabaseInfo = info,
                Country = countryManager.GetCountry(update.CountryCode),
                Description = update.Description,
                FileInfo = update.ToDatabaseUpdateFileInfo(),
                IsInstalled = false,
                Make = update.Make,
                Model = update.Model
            };
            return dbUpdate;
        }

        public static DatabaseUpdateFileInfo ToDatabaseUpdateFileInfo(this IUpdateItem update)
        {
            if (update != null)
            {
                // Only the file name is kept: "updates/abc.upd" becomes "abc.upd".
                return new DatabaseUpdateFileInfo { Filename = Path.GetFileName(update.Filename), Timestamp = update.Timestamp };
            }
            return null;
        }
    }
}
