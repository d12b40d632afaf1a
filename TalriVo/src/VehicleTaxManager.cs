/*
 * Stores vehicle tax values in user settings under the "VEHICLE TAX" section, with one entry per
 * dictionary key. Each entry is named by the vehicle hash, a bar and the key, so hash "ab12" with
 * key 3 gives "ab12|3".
 */
using System.Collections.Generic;

using Microsoft.Office.Interop.Excel;

using log4net;

using EVVOTIA.V5.Core.Api;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Settings;

namespace TalriVo
{
    public static class VehicleTaxManager
    {

        private static IJATOSettingsProvider _settingsProvider = new EVVOTIASettingsProvider();


        public static void SetVehicleTaxValue(string vehicleHash, Dictionary<int, string> vehicleTaxValues)
        {
            foreach (var kvp in vehicleTaxValues)
                _settingsProvider.Set(SourceSettings.User, "VEHICLE TAX", vehicleHash + "|" + kvp.Key.ToString(), kvp.Value);
        }
    }
}
