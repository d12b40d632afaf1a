using EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface.Interface
{
    /// <summary>
    /// Interface to handle Database Querry Settings
    /// </summary>
    public interface IDBQuerySettings : ISettingsBase
    {
        /// <summary>
        /// Get queries
        /// </summary>
        /// <param name="databaseDescription">The database description.</param>
        /// <returns>List of queries</returns>
        ObservableCollection<Query> GetQueryList(string databaseDescription);

        /// <summary>
        /// Gets the database query details.
        /// </summary>
        /// <returns>List of database query details</returns>
        BindingList<DBQueryDetails> GetDBQueryList(); 
    }
}
