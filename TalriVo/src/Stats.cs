/*
 * Collects usage statistics and sends each one, under a key name, to Client.AddStatsWCF along with
 * the licence number from a new LicenceManager. GetUsageStatsKeyFromControlId turns a control id
 * into a key name. GetQueryStats takes a snapshot of a query's settings and of its selection and
 * condition elements as a QueryStats. ProcStats carries a procedure name, and either object can be
 * the payload of AddStats. The string overload of AddStats drops empty keys, so ids without a
 * mapping send nothing, while the KEY overload always sends the enum member's name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Core.Api;
using EVVOTIA.V5.Shared.Licencing;
using EVVOTIA.V5.V5Monitor.Shared;

namespace TalriVo
{
	/// <summary>
	/// One schema element reduced to its numeric id and schema type, copied from the keys of a
	/// query's selections or conditions.
	/// </summary>
	public class SchemaIDDataType
	{
		public int SchemaID { get; set; }
		public SchemaType DataType { get; set; }
	}
	/// <summary>
	/// Snapshot of one query built by GetQueryStats. Its lists are always created there, so they
	/// are empty rather than null when the query has no selections or conditions.
	/// OrientationHorizontal is not set by GetQueryStats and stays false unless a caller fills it.
	/// </summary>
	public class QueryStats
	{
		public DateTime? QueryExecutionDate { get; set; }
		public string Database { get; set; }
		public DateTime? DatabaseDate { get; set; }
		public int SubjectGroup { get; set; }
		public bool OptionsIncentives { get; set; }
		public bool OrientationHorizontal { get; set; }
		public bool AppendMode { get; set; }
		public bool BenchmarkSet { get; set; }
		public List<SchemaIDDataType> Selections { get; set; }
		public List<SchemaIDDataType> Conditions { get; set; }
		public List<string> Country { get; set; }
		public List<string> Make { get; set; }
		public List<string> Model { get; set; }
	}

	public class ProcStats
	{
		public ProcStats(string fileName, string method)
		{
			// Joins both parts with a comma, so ("Book1", "Run") gives "Book1,Run"; a null part
			// becomes an empty string, so ("Book1", null) gives "Book1,".
			Procedure = fileName + "," + method;
		}
		public ProcStats() { }

		public string Procedure { get; set; }
	}

	public class Stats
	{
		/// <summary>
		/// Statistics keys; AddStats(KEY, ...) sends the member name, not its number.
		/// </summary>
		public enum KEY
		{
			/// <summary>
			/// Fallback that UserNotification.AddStats uses when a key string does not parse to any
			/// other member.
			/// </summary>
			Undefined,
			QueryFromChoose,
			QueryFromQuery,
			QueryFromOrganise,
			QueryFromRefresh,
			SaveEVVOTIAWorkbook,
			ProcedureRun,
			ProcedureRefresh,
			QueryFromChooseByMakeModel,
			QueryFromChooseByReg,
		}
		/// <summary>
		/// Maps a control id to its statistics key name by exact, case-sensitive match, for example
		/// "EvvotiaWLTP" to "RetrieveWLTP".
		/// </summary>
		public static string GetUsageStatsKeyFromControlId(string id)
		{
            switch (id)
            {
                case "EvvotiaNew": return "NewQuery";
                case "EvvotiaDatabase": return "SelectDatabase";
                case "EvvotiaQuery": return "Query";
                case "EvvotiaChoose": return "Choose";
                case "EvvotiaOrganise": return "Organise";
                case "EvvotiaVolumes": return "Volumes";
                case "EvvotiaRefresh2": return "RefreshQuery";
                case "EvvotiaSelectBenchmark": return "SelectBenchmark";
                case "EvvotiaVertical": return "OrientationVertical";
                case "EvvotiaKeepHighlighted": return "KeepHighlighted";
                case "EvvotiaHorizontal": return "OrientationHorizontal";
                case "EvvotiaRemoveHighlighted": return "RemoveHighlighted";
                case "EvvotiaNormalMode": return "NormalMode";
                case "EvvotiaCompareMode": return "CompareMode";
                case "EvvotiaExceptionMode": return "ExceptionMode";
                case "EvvotiaColWidthAuto": return "AutoColumnWidth";
                case "EvvotiaColWidthLarger": return "IncreaseColumnWidth";
                case "EvvotiaColWidthSmaller": return "DecreaseColumnWidth";
                case "EvvotiaOptionViewer": return "OptionViewer";
                case "BuildAdd": return "BuildOption";
                case "BuildAuto": return "AutomaticBuild";
                case "BuildDel": return "UnbuildOption";
                case "BuildRetr": return "RetrieveUnbuilt";
                case "EvvotiaDuplicateVehicle": return "DuplicateVehicle";
                case "UdvAdd": return "AddEquipment";
                case "UdvEdit": return "EditEquipment";
                case "UdvDel": return "DeleteEquipment";
                case "UdvRetr": return "RetrieveUnedited";
                case "UdvDeleteVehicle": return "DeleteVehicle";
                case "UdvCommit": return "CommitVehicle";
                case "EvvotiaWLTP": return "RetrieveWLTP";
                case "EvvotiaWLTPRemove": return "RemoveWLTP";
                case "EvvotiaWLTPV5Monitor": return "ShowWLTPNotifications";
                case "EvvotiaWLTPHelp": return "WLTPHelp";
                case "EvvotiaRefreshManager": return "RefreshManager";
                case "EvvotiaSegmentManager": return "SegmentManager";
                case "EvvotiaTabSegmentReport": return "SegmentReport";
                case "EvvotiaCurrencyManager": return "CurrencyManager";
                case "EvvotiaValueManager": return "ValueManager";
                case "EvvotiaControlPanel": return "ControlPanel";
                case "EvvotiaShowNotification": return "ShowV5MonitorNotifications";
                case "EvvotiaExportNotification": return "ExportV5MonitorNotifications";
                case "EvvotiaSystemDiag": return "V5Diagnostic";
                case "EvvotiaInstallLicence": return "InstallLicence";
                case "EvvotiaManualValidateLicence": return "ManualLicenceValidation";
                case "EvvotiaRequestLicence": return "RequestLicence";
                case "EvvotiaAbout": return "About";
                case "EvvotiaUserManual": return "Help";
                case "EvvotiaSearchKnowledge": return "SearchKnowledge";
                case "EvvotiaOpenSupportCase": return "OpenSupportCase";
                // Unknown or null ids give an empty key, which AddStats(string, ...) ignores, so
                // nothing is recorded for them.
                default: return "";
            }
		}

		/// <summary>
		/// Non-volatile struct return
		/// </summary>
		/// <param name="query"></param>
		/// <returns></returns>
		public static QueryStats GetQueryStats(IQuery query)
		{
			// Selections stay empty when the query reports none, because HasSelections is checked
			// before Selections is read.
			List<SchemaIDDataType> selections = new List<SchemaIDDataType>();
			if (query.HasSelections)
			{
				foreach (ISchemaElement selection in query.Selections.GetKeys().ToList())
				{
                    var s = new SchemaIDDataType { SchemaID = selection.Id, DataType = selection.SchemaType };
					selections.Add(s);
				}
			}
			List<SchemaIDDataType> conditions = new List<SchemaIDDataType>();
			List<string> country = new List<string>();
			List<string> make = new List<string>();
			List<string> model = new List<string>();

			// Condition keys are copied the same way as selections. Country, make and model values
			// are read only when the query has conditions; otherwise their lists stay empty.
			if (query.HasConditions)
			{
                foreach (ISchemaElement condition in query.Conditions.GetKeys().ToList())
				{
                    var c = new SchemaIDDataType { SchemaID = condition.Id, DataType = condition.SchemaType };
					conditions.Add(c);
				}

				// When nothing matches, FirstOrDefault on the key/value pairs yields a default
				// pair whose Value is null, so the null check below covers a missing country
				// condition. Only the first matching condition's criteria are copied.
				var countryCondition = query.Conditions.ToEnumerable().FirstOrDefault(s => s.Key.SchemaType == SchemaType.Country).Value;
				if (countryCondition != null)
				{
					foreach (string cc in countryCondition.Criteria)
						country.Add(cc);
				}

                // Make is found as the Master-type element whose id equals
                // MasterGenericAttribute.Make, not by a schema type of its own as country and
                // model are.
                var makeCondition = query.Conditions.ToEnumerable().FirstOrDefault(s => s.Key.Id == (int)MasterGenericAttribute.Make && s.Key.SchemaType == SchemaType.Master).Value;
                if (makeCondition != null)
                {
                    foreach (string mc in makeCondition.Criteria)
                        make.Add(mc);
                }
                var modelCondition = query.Conditions.ToEnumerable().FirstOrDefault(s => s.Key.SchemaType == SchemaType.Model).Value;
				if (modelCondition != null)
				{
					foreach (string mc in modelCondition.Criteria)
						model.Add(mc);
				}
			}
			// BenchmarkSet is true for any nonzero benchmark vehicle UID. QueryExecutionDate is
			// the local time of this call. Database code, database date and subject group are read
			// through query.Session.
			var stats =  new QueryStats
			{
				AppendMode = query.AccumulateResults,
				BenchmarkSet = query.BenchmarkVehicleUID == 0 ? false : true,
				Database = query.Session.Database.Code,
				DatabaseDate = query.Session.Database.GetLastUpdateDate(),
				OptionsIncentives = query.EnableOptionsIncentives,
				QueryExecutionDate = DateTime.Now,
				SubjectGroup = query.Session.SubjectGroupId,
				Selections = selections,
				Conditions = conditions,
				Country = country,
				Make = make,
				Model = model
			};
			return stats;
		}

		public static void AddStats(string dynKey, object stats)
		{
			// Empty keys, as returned by GetUsageStatsKeyFromControlId for unknown ids, are
			// dropped before any licence lookup; a null key is not equal to "" and is passed on.
			if (dynKey != "")
			{
				LicenceManager lm = new LicenceManager();
				Client.AddStatsWCF(lm.GetLicenceNumber(), dynKey, stats, "127.0.0.1");
			}
		}
		/// <summary>
		/// Sends the enum member's name as the key, so KEY.ProcedureRun is sent as "ProcedureRun";
		/// there is no empty check, so even KEY.Undefined is sent.
		/// </summary>
		public static void AddStats(KEY key, object stats)
		{
			LicenceManager lm = new LicenceManager();
			Client.AddStatsWCF(lm.GetLicenceNumber(), key.ToString(), stats, "127.0.0.1");
		}
	}

}
