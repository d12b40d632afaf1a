using System;
using System.Linq;

namespace EVVOTIA.V5.Shared.Model
{
    /// <summary>
    /// The kinds of vehicle database. A database code starts with its type's name (see
    /// DatabaseInfo.Parse); the spellings the parts give one kind are same-value aliases.
    /// </summary>
    public enum DatabaseType
    {
        Unknown = 0,
        Newcar,
        Volumes,
        Volumes2,
        ModelMix,
        SpecsToModelMix,
        Cars_Current,
        Cars_Historic,
        Commercial_Current,
        Commercial_Historic,
        CombinedCarsComm,
        Agriculture,
        Agricultural_Equipment = Agriculture,
        AGRICULTURE_REG = Agriculture,
        V5_AGRI = Agriculture,
        NorthAmerica,
        NorthAmericaCommercial,
        NorthAmericaTruck,
        NorthAmericaTruckCommercial,
        NorthAmericalMC,
        NorthAmericalAg,
        NorthAmericaFood,
        UK,
        JE,
        LITE,
        JMA,
        JMC,
        JMCD,
        JMS,
        JMASpecs,
        JMCSpecs,
        BA,
        BE,
        BU,
        BT,
        CA,
        CE,
        CU,
        PA,
        SA,
        JATOUS15Million,
        JATOUSRental,
        JATOUSFleet,
        EVVOTIAExtendedForAutoInc,
        Vincentric,
        Chilton
    }

    public static class DatabaseTypeExtensions
    {
        /// <summary>
        /// Whether databases of this type hold volumes rather than specifications.
        /// </summary>
        public static bool IsVolumes(this DatabaseType type)
        {
            return type == DatabaseType.Volumes || type == DatabaseType.Volumes2
                || type == DatabaseType.ModelMix || type == DatabaseType.SpecsToModelMix;
        }

        /// <summary>
        /// The type's part of a database code, which quick-update files also carry as their prefix.
        /// </summary>
        public static string GetDatabaseCode(this DatabaseType type)
        {
            return type.ToString();
        }

        /// <summary>
        /// The type whose code starts the database code, followed by "_", or that is the whole code;
        /// Unknown when none is.
        /// </summary>
        internal static DatabaseType FromDatabaseCode(string code, out string countryCode)
        {
            countryCode = code;
            foreach (var name in Enum.GetNames(typeof(DatabaseType)).OrderByDescending(n => n.Length))
            {
                if (string.Equals(code, name, StringComparison.OrdinalIgnoreCase))
                {
                    return (DatabaseType)Enum.Parse(typeof(DatabaseType), name);
                }
                if (code.StartsWith(name + "_", StringComparison.OrdinalIgnoreCase))
                {
                    countryCode = code.Substring(name.Length + 1);
                    return (DatabaseType)Enum.Parse(typeof(DatabaseType), name);
                }
            }
            return DatabaseType.Unknown;
        }
    }
}
