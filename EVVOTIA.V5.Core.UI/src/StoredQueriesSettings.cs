/*
 * Holds plain flags and the chosen stored query name, with no behaviour of its own.
 */
namespace EVVOTIA.V5.Core.UI
{
	public class StoredQueriesSettings
	{
		public bool IsAppendQuery { get; set; }
		public bool BuildOption { get; set; }
		public bool IncludeOptionsIncentives { get; set; }
		public string SelectedStoredQuery { get; set; }
	}
}
