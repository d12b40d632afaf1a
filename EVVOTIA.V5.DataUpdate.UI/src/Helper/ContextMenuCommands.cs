/*
 * Exposes two grid context-menu commands as static properties. Each is a BaseCommand built around
 * the OnToggleFilteringClicked or OnToggleGroupingClicked handler. A command is created on the
 * first read of its property and then cached in a static field, so every binding shares one
 * instance.
 */
using Syncfusion.UI.Xaml.Utility;

namespace EVVOTIA.V5.DataUpdate.UI.Helper
{
    /// <summary>
    /// Contains <see cref="Syncfusion.UI.Xaml.Grid.SfDataGrid"/> commands.
    /// </summary>
    public static partial class ContextMenuCommands
    {
        #region Public Properties

        /// <summary>
        /// Gets the command which toggles filtering.
        /// </summary>
        public static BaseCommand ToggleFiltering
        {
            get
            {
                // A null field means the property has not been read yet; after the first read the
                // cached command is returned.
                if (toggleFiltering == null)
                {
                    toggleFiltering = new BaseCommand(OnToggleFilteringClicked);
                }

                return toggleFiltering;
            }
        }

        /// <summary>
        /// Gets the command which toggles grouping.
        /// </summary>
        public static BaseCommand ToggleGrouping
        {
            get
            {
                if (toggleGrouping == null)
                {
                    toggleGrouping = new BaseCommand(OnToggleGroupingClicked);
                }

                return toggleGrouping;
            }
        }
        #endregion

        #region Fields
        private static BaseCommand toggleFiltering;
        private static BaseCommand toggleGrouping;
        #endregion
    }
}
