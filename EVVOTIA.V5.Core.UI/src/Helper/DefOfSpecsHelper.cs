/*
 * Maps a database type code to the region used for definitions of specifications. The int form
 * logs any failure and falls back to Unknown.
 */
using System;
using System.Reflection;
using EVVOTIA.V5.Core.Api.Interface;
using log4net;
using EVVOTIA.V5.Shared.Model;

namespace EVVOTIA.V5.Core.UI.Helper
{
    internal class DefOfSpecsHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static EVVOTIA.V5.UI.DefOfSpecs.Model.Type GetDefOfSpecType(DatabaseType? dbType)
        {
            // A null type, or any type not listed below, falls through to Unknown. For example, CE
            // maps to Europe and BT maps to TruckUS.
            switch (dbType)
            {
                case DatabaseType.BA:
                case DatabaseType.CA:
                case DatabaseType.PA:
                    return EVVOTIA.V5.UI.DefOfSpecs.Model.Type.Asia;
                case DatabaseType.BE:
                case DatabaseType.CE:
                    return EVVOTIA.V5.UI.DefOfSpecs.Model.Type.Europe;
                case DatabaseType.BU:
                case DatabaseType.CU:
                case DatabaseType.SA:
                    return EVVOTIA.V5.UI.DefOfSpecs.Model.Type.NorthAmerica;
                case DatabaseType.BT:
                    return EVVOTIA.V5.UI.DefOfSpecs.Model.Type.TruckUS;
            }
            return EVVOTIA.V5.UI.DefOfSpecs.Model.Type.Unknown;
        }

        /// <summary>
        /// Returns the enum's underlying integer. If the lookup throws, the error is logged and the
        /// integer for Unknown is returned.
        /// </summary>
        public static int GetDefSpecTypeInt(DatabaseType? dbType)
        {
            try
            {
                return (int)GetDefOfSpecType(dbType);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to get Definitions of Spec Type", ex);

            }
            return (int)EVVOTIA.V5.UI.DefOfSpecs.Model.Type.Unknown;

        }
    }//EOF DefOfSpecsHelper

}
