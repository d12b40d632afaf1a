/*
 * Declares the numbering, mode and Win32 window-index enums that Connect uses, plus two helpers
 * that act on the vehicle under the cursor. SetVehicleAndOption resolves the current vehicle, item
 * and option through its ref parameters, and may switch a segment-management request to option
 * management. Refresh warns when a vehicle has dropped out of the query, both as a notification
 * and as a note on that vehicle, and then refreshes the UDV view. Both methods read shared state
 * through WorkbookContext and the current-selection helpers rather than through parameters.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using EVVOTIA.V5.Core.Api;
using static EVVOTIA.V5.Core.Api.NativeMethods;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Core.UI;
using EVVOTIA.V5.Core.UI.UDV;
using EVVOTIA.V5.Core.UI.Utility.Extensions;
using EVVOTIA.V5.Shared.Licencing;
using EVVOTIA.V5.Shared.Messaging;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.Styles;
using EVVOTIA.V5.V5Monitor.Shared;
using log4net;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;

namespace TalriVo
{
    public partial class Connect : IRibbonExtensibility
    {
        /// <summary>
        /// Every member except NULL carries an explicit number that is out of declaration order, so
        /// these values must be matched by number and never by position.
        /// </summary>
        private enum MenuStrings
        {
            NULL = 0,
            XLL_EVVOTIA_BARNAME = 2120,
            XLL_FILE_REFRESH_TEXT = 2096,
            XLL_EVVOTIA_MENU_TEXT = 2001,
            XLL_QUERY_MENU_TEXT = 2003,
            XLL_SEG_MENU_TEXT = 2005,
            XLL_SELECT_MENU_TEXT = 2250,
            XLL_ORGAN_MENU_TEXT = 2252,
            XLL_PROC_MENU_TEXT = 2007,
            XLL_HORIZ_MENU_TEXT = 2009,
            XLL_VERT_MENU_TEXT = 2011,
            XLL_CP_MENU_TEXT = 2315,
            XLL_DU_MENU_TEXT = 2317,
            XLL_PREF_MENU_TEXT = 2013,
            XLL_SGROUP_MENU_TEXT = 2242,
            XLL_DATA_MENU_TEXT = 2023,
            XLL_CHOOSE_MENU_TEXT = 2015,
            XLL_ORG_MENU_TEXT = 2230,
            XLL_VALMAIN_MENU_TEXT = 2196,
            XLL_CURRMAN_MENU_TEXT = 2309,
            XLL_REF_MAN_MENU_TEXT = 2284,
            XLL_SEGMAN_MENU_TEXT = 2287,
            XLL_SEGREP_MENU_TEXT = 2289,
            XLL_TABSEGREP_MENU_TEXT = 2312,
            XLL_KEEPHIGHLIGHTED_TEXT = 2186,
            XLL_REMOVEHIGHLIGHTED_TEXT = 2189,
            XLL_EVVOTIA_NORM_TIP = 2125,
            XLL_EVVOTIA_COMP_TIP = 2128,
            XLL_EVVOTIA_EXCP_TIP = 2131,
            XLL_EVVOTIA_VIEW_TIP = 2137,
            XLL_EVVOTIA_KEEP_TIP = 2245,
            XLL_EVVOTIA_PBMK_TIP = 2134,
            XLL_JATOEDIT_BARNAME = 2165,
            XLL_GROUP_WIZARD = 2174,
            XLL_GROUP_QUERY = 2166,
            XLL_GROUP_DATA = 2167,
            XLL_GROUP_DATABASE = 2168,
            XLL_GROUP_UTILITIES = 2169,
            XLL_TOP10PROCS_LABEL = 2170,
            XLL_GROUP_DOWNLOAD = 2173,
            XLL_BUILD_BARNAME = 2140,
            XLL_BUILD_ADD_TIP = 2141,
            XLL_BUILD_RMV_TIP = 2144,
            XLL_BUILD_BBK_TIP = 2153,
            XLL_BUILD_BPF_TIP = 2159,
            XLL_BUILD_RUB_TIP = 2147,
            XLL_UDV_BARNAME = 2260,
            XLL_UDV_ADDSTD_TIP = 2261,
            XLL_UDV_DELEQ_TIP = 2267,
            XLL_UDV_EDITEQ_TIP = 2264,
            XLL_UDV_RUE_TIP = 2270,
            XLL_UDV_SAVE_TIP = 2291,
            XLL_UDV_DVEH_TIP = 2325,
            XLL_SAVE_CHANGES = 2081,
            XLL_DIALOG_TITLE = 2088,
            XLL_SORTORDER_MENU_TEXT = 2401,
            XLL_SORTORDER_MENU_DESC = 2402,
            XLL_STOREDQUERIES_MENU_TEXT = 2403,
            XLL_STOREDQUERIES_MENU_DESC = 2404,
            XLL_CONDITIONS_MENU_TEXT = 2405,
            XLL_CONDITIONS_MENU_DESC = 2406,
            XLL_SELECTIONS_MENU_TEXT = 2407,
            XLL_SELECTIONS_MENU_DESC = 2408,
            XLL_VOLUMES_MENU_TEXT = 2409,
            XLL_VOLUMES_MENU_DESC = 2410,
            XLL_SHOWOUTLINE_MENU_TEXT = 2411,
            XLL_SHOWOUTLINE_MENU_DESC = 2412,
            XLL_HIDEOUTLINE_MENU_TEXT = 2413,
            XLL_HIDEOUTLINE_MENU_DESC = 2414,
            XLL_VFR_MENU_HELP = 2115,
            XLL_VFR_MENU_HELP_DESC = 2116,
            XLL_VFR_MENU_TXT = 2117,
            XLL_VFR_MENU_TXT_DESC = 2118,
            XLL_MANAGE_BARNAME = 2119,
            XLL_GROUP_MANAGE = 2171,
            XLL_GROUP_SEGMENTS = 2172,
            XLL_EVVOTIA_MODE_TXT = 2255,
            XLL_EVVOTIA_OUTPUT_TXT = 2257,
            XLL_EVVOTIA_OUTLINE_TXT = 4000,
            XLL_EVVOTIA_BASKET_TXT = 4002
        }

        private enum ColumnWidth
        {
            Auto, // Dynamic
            Manual // Fixed
        }

        private enum OutputMode
        {
            Normal,
            Compare,
            ComparePlus,
            Exception
        }

        private enum OutputDirection
        {
            Horizontal,
            Vertical
        }

        public enum ERR
        {
            SUCCESS = 0,
            FAILURE = 0x0000C000
        }

        /// <summary>
        /// Standard Win32 indices for GetWindowLong/SetWindowLong, which select the window
        /// procedure, instance, parent, style, extended style, user data or control id.
        /// </summary>
        public enum GWL
        {
            GWL_WNDPROC = -4,
            GWL_HINSTANCE = -6,
            GWL_HWNDPARENT = -8,
            GWL_STYLE = -16,
            GWL_EXSTYLE = -20,
            GWL_USERDATA = -21,
            GWL_ID = -12
        }

        /// <summary>
        /// The outputs are ref parameters, so on any early return the ones not yet assigned keep
        /// the caller's values. vehicle and itemValue are set to null when their lookup fails.
        /// </summary>
        void SetVehicleAndOption(ref IVehicle vehicle, ref IItemValue itemValue, ref IOption theOption,
            ref bool optionNotFound, ref bool builtOption, ref OpenMode openMode)
        {
            // With no usable database, nothing is touched and the caller's arguments come back
            // unchanged.
            if (!WorkbookContext.IsDatabaseUsable)
                return;
            // Options and incentives must be in the query for option lookup to work. Otherwise the
            // helper is asked to include them and rerun the query, and this call ends without
            // resolving anything.
            if (!IsQueryIncludingOptionsAndIncentives()) {
                IncludeOptionsAndIncentivesAndRunQuery(_FUNCTIONALITY_REQUIRES_INCLUDINGOPTIONS_MESSAGEID);
                return;
            }
            // Get the current theoretical vehicle (must not be retro spec).
            vehicle = GetCurrentVehicle(false);
            // When no vehicle is current, the caller gets vehicle as null and every other argument
            // as passed in.
            if (vehicle == null)
                return;

            // Get the current item.
            itemValue = GetCurrentItem(vehicle);
            if (itemValue == null)
                return;

            // Find the option the user is selecting
            var options = vehicle.GetOptions(itemValue.Item);

            int optionId;
            string optionCode;
            OptionType optionType;
            if (options != null)
            {
                // builtOption starts as "any option is built" and may be narrowed further down. If
                // options is null, builtOption and theOption stay as the caller passed them.
                builtOption = options.Any(o => o.BuildState == OptionBuildState.BUILT);
                if (GetCurrentOptionPackCode(out optionId, out optionCode, out optionType))
                {
                    // Matching on type and code happens only when there is a code and the type is
                    // a defined OptionType member. If these conditions fail, theOption keeps its
                    // incoming value.
                    if (!String.IsNullOrEmpty(optionCode) &&
                        Enum.IsDefined(optionType.GetType(), optionType))
                    {
                        theOption = options.FirstOrDefault(o => o.Type == optionType && o.Code.Equals(optionCode));
                    }

                    // Falls back to matching by id, but only for a positive id, when type and code
                    // found nothing.
                    if (theOption == null && optionId > 0)
                    {
                        int id = Convert.ToInt32(optionId);
                        theOption = options.FirstOrDefault(o => o.Id == id);
                    }
                    optionNotFound = theOption == null;
                    // Example: options A (built) and B (not built). With the cursor on B,
                    // theOption becomes B and builtOption becomes false. With the cursor on an
                    // unknown option, optionNotFound is true and theOption falls back to A, while
                    // builtOption stays true.
                    if(builtOption)
                    {
                        if(optionNotFound)
                        {
                            theOption = options.FirstOrDefault(x => x.BuildState == OptionBuildState.BUILT);
                        }
                        else if(theOption.BuildState != OptionBuildState.BUILT)
                        {
                            builtOption = false;
                        }
                    }
                } 
                else if(builtOption)
                {
                    // When no option or pack is under the cursor, the first built option is picked
                    // so that a built vehicle still resolves to one.
                    theOption = options.FirstOrDefault(x => x.BuildState == OptionBuildState.BUILT);
                }
            }

            // Only a ManageSegment request can be changed here, and it can only become
            // ManageOption. Every other openMode passes through unchanged.
            if (openMode == OpenMode.ManageSegment)
            {
                var value = itemValue.GetValue();
                if (value != null &&
                    itemValue.CodeEquals(ManagerViewModel.CodeForAStandardEquipment) &&
                    itemValue.Item.SchemaType == SchemaType.Equipment && 
                    itemValue.AttributeValues.Where(aV => !aV.SchemaElement.IsPrice()).Count() == 0)
                {
                    // A standard-equipment equipment item whose only attribute values are prices
                    // has nothing to manage at segment level.
                    openMode = OpenMode.ManageOption;
                }
                else if (
                          (value == null && theOption == null) ||
                          (value != null &&
                           itemValue.CodeEquals(ManagerViewModel.CodeForEquipmentNotAvailable) &&
                           itemValue.Item.SchemaType == SchemaType.Equipment))
                {
                    // Also falls back to option management when the cell has no value and no
                    // option was resolved, or when the item is an equipment item coded as not
                    // available.
                    openMode = OpenMode.ManageOption;
                }
            }
        }
        /// <summary>
        /// RefreshUDV(true) runs whether or not the warning is raised.
        /// </summary>
        void Refresh(IVehicle vehicle)
        {
            // project has vehicles that do not appear in this query
            if (vehicle.Status.HasFlag(VehicleStatus.NoLongerInQuery))
            {
                // HasFlag tests only the NoLongerInQuery bit, so other status flags set alongside
                // it do not block the warning. The vehicle UID is passed as the message argument.
                Client.Send(
                    61115,
                    new object[]
                    {
                        vehicle.UID
                    },
                    NotificationType.Warning,
                    NotificationSource.Database,
                    "",
                    0
                );

                // The same notification id and UID argument are formatted again in the UI
                // language, so that the note text matches the notification just sent.
                var msgMgr =
                    new NotificationManager(null);

                var msg =
                    msgMgr.GetNotificationText
                        (61115,
                        UISettings.ISOLanguage,
                            new object[]
                            {
                                vehicle.UID
                            });

                // The note is attached by the vehicle's Index, not by its UID.
                g_fnAddNote(vehicle.Index, msg);
            }
            RefreshUDV(true);
        }
    }
}
