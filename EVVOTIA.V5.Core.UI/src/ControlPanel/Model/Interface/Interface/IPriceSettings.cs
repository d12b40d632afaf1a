using EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes;
using EVVOTIA.V5.Shared.Model;
using System.Collections.Generic;
using System.ComponentModel;

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface.Interface
{
    /// <summary>
    /// interface to handle price settings.
    /// </summary>
    public interface IPriceSettings : ISettingsBase
    {
        /// <summary>
        /// Gets the item selection list.
        /// </summary>
        BindingList<PriceSchemaInfo> GetItemSelectionList();
        /// <summary>
        /// Gets or sets the select price value item.
        /// </summary>
        /// <value>
        /// The select price value item.
        /// </value>
        PriceValues SelectPriceValueItem { get; set; }
        /// <summary>
        /// Gets the price value list.
        /// </summary>
        /// <value>
        /// The price value list.
        /// </value>
        PriceValues[] PriceValueList { get; }
        /// <summary>
        /// Gets or sets the price value code.
        /// </summary>
        /// <value>
        /// The price value code.
        /// </value>
        int PriceValueCode { get; set; }
        /// <summary>
        /// Gets or sets the price value desc.
        /// </summary>
        /// <value>
        /// The price value desc.
        /// </value>
        string PriceValueDesc { get; set; }
        /// <summary>
        /// Gets the type of the option price.
        /// </summary>
        /// <param name="sDBType">Type of the s database.</param>
        /// <param name="lPriceType">Type of the l price.</param>
        int GetOptionPriceType(string sDBType, int lPriceType);
        /// <summary>
        /// Sets the type of the option price.
        /// </summary>
        /// <param name="sDBType">Type of the s database.</param>
        /// <param name="lPriceType">Type of the l price.</param>
        /// <param name="lOptionPriceType">Type of the l option price.</param>
        bool SetOptionPriceType(string sDBType, int lPriceType, int lOptionPriceType);
        /// <summary>
        /// Gets the price type order.
        /// </summary>
        /// <param name="sDBType">Type of the s database.</param>
        string GetPriceTypeOrder(string sDBType);
        /// <summary>
        /// Sets the price type order.
        /// </summary>
        /// <param name="sDBType">Type of the s database.</param>
        /// <param name="lstPriceType">Type of the LST price.</param>
        bool SetPriceTypeOrder(string sDBType, List<int> lstPriceType);
        /// <summary>
        /// Moves up command data.
        /// </summary>
        /// <param name="state">The state.</param>
        void MoveUpCommandData(PriceSchemaInfo state);
        /// <summary>
        /// Moves down command data.
        /// </summary>
        /// <param name="state">The state.</param>
        void MoveDownCommandData(PriceSchemaInfo state);
        /// <summary>
        /// Gets or sets the selected price information.
        /// </summary>
        /// <value>
        /// The selected price information.
        /// </value>
        PriceSchemaInfo SelectedPriceInfo { get; set; }
        /// <summary>
        /// Gets the data base type.
        /// </summary>
        /// <value>
        /// The get data base type.
        /// </value>
        DatabaseType GetDataBaseType { get; }
    }
}
