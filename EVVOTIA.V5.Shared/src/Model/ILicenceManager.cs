/*
 * Declares the licence operations the programs rely on: checking validity, expiry and the licence
 * number, asking which databases and countries are licensed, reading the licence's feature bits
 * and per-database details, and validating or installing a licence file.
 */
using System;
using System.Collections.Generic;

namespace EVVOTIA.V5.Shared.Model
{
    /// <summary>
    /// The installed licence: what it allows, and its installation and validation.
    /// </summary>
    public interface ILicenceManager
    {
        bool IsLicenceValid();

        void Refresh();

        bool IsDatabaseLicensed(string databaseCode);

        UserLicence GetLicence();

        int GetLicenceNumber();

        LicenceValidationResult Validate(string licenceFilePath);

        LicenceValidationResult InstallAndValidate(string licenceFilePath);

        bool SetLicencePath(string path);

        bool IsLicencedCountry(DatabaseType type, string countryCode);

        bool IsLicenceNumberValid();

        bool HasLicencedDatabases();

        bool HasLicenceExpired();

        IEnumerable<string> GetLicensedDatabases();

        /// <summary>
        /// Its bits are the ones FeatureDescription names.
        /// </summary>
        int GetLicenceFunctionality();

        Dictionary<string, DBLicenceSettings> GetDatabaseLicencedDetails();

        List<DateTime> GetDatabaseAccessDates();
    }
}
