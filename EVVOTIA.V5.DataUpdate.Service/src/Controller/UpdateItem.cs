namespace EVVOTIA.V5.DataUpdate.Service.Controller
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;
    using EVVOTIA.V5.Shared.Model;

    /// <summary>
    /// Represents an update item.
    /// </summary>
    public class UpdateItem : IUpdateItem
    {
        /// <summary>Gets or sets the country code for updated database files.</summary>
        /// <value>The country code.</value>
        [XmlElement("Ctry")]
        public string CountryCode { get; set; }

        /// <summary>Gets or sets the volume code for volume based updates.</summary>
        /// <value>The volume code, or <c>null</c> if not applicable.</value>
        [XmlElement("VolTyp")]
        public string VolumeType { get; set; }

        /// <summary>Gets or sets the vehicle type for database based updates.</summary>
        /// <value>The vehicle type.</value>
        [XmlElement("VehTyp")]
        public string VehicleType { get; set; }

        /// <summary>Gets or sets the filename of the file to update.</summary>
        /// <value>The filename of the file.</value>
        [XmlElement("Fn")]
        public string Filename { get; set; }

        /// <summary>Gets or sets the make for quick updates.</summary>
        /// <value>The make code, or <c>null</c> if not applicable.</value>
        [XmlElement("Mk")]
        public string Make { get; set; }

        /// <summary>Gets or sets the model for quick updates.</summary>
        /// <value>The model code, or <c>null</c> if not applicable.</value>
        [XmlElement("Mod")]
        public string Model { get; set; }

        /// <summary>Gets or sets the date of the update.</summary>
        /// <value>The date of the update.</value>
        [XmlElement("Dt")]
        public string Date { get; set; }

        /// <summary>Gets or sets the time of the update.</summary>
        /// <value>The time of the update.</value>
        [XmlElement("Tm")]
        public string Time { get; set; }

        /// <summary>Gets or sets the description of the update.</summary>
        /// <value>The description of the update.</value>
        [XmlElement("Desc")]
        public string Description { get; set; }

        /// <summary>Gets or sets the timestamp of the interim database embedded in an update file.</summary>
        [XmlElement("EmbDt")]
        public string EmbeddedDate { get; set; }

        /// <summary>Gets or sets the database codes that receive files in a quick update.</summary>
        [XmlElement("Dbs")]
        public string Databases { get; set; }

        /// <summary>Gets the timestamp of the update.</summary>
        /// <value>A combination of the date and time of the update.</value>
        [XmlIgnore]
        public DateTime Timestamp
        {
            get
            {
                // Date and Time are joined with one space and read as UTC in the invariant
                // culture, so the result does not shift with the machine's time zone or locale; a
                // malformed Date or Time makes this getter throw rather than return a default.
                return DateTime.Parse(string.Format("{0} {1}", Date, Time),
                    CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
            }
        }

        /// <summary>
        /// Gets the filenames of locally downloaded files for a database update.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<string> DatabaseFilenames
        {
            // Expanded lazily on every access, so each enumeration rebuilds the list from the
            // current Filename.
            get { return GenerateFilesNames(Filename); }
        }

        /// <summary>
        /// Gets the type of the file.
        /// </summary>
        [XmlIgnore]
        public UpdateFileType FileType
        {
            get
            {
                if (!string.IsNullOrEmpty(Filename))
                {
                    var extension = Path.GetExtension(Filename);

                    // Only the first letter after the dot is tested, so any extension starting
                    // with V, M or T matches; the order of the checks decides which type wins.
                    if (extension.StartsWith(".V", StringComparison.OrdinalIgnoreCase))
                        return UpdateFileType.VolumesUpdate;
                    if (extension.StartsWith(".M", StringComparison.OrdinalIgnoreCase))
                        return UpdateFileType.ModelMixUpdate;
                    if (extension.StartsWith(".T", StringComparison.OrdinalIgnoreCase))
                        return UpdateFileType.SpecificationsUpdate;
                    // A split database such as "x.001-004" has the extension ".001-004", which
                    // still starts with ".001" and is classed as a database.
                    if (extension.StartsWith(".001", StringComparison.OrdinalIgnoreCase))
                        return UpdateFileType.Database;
                }

                // Reached for a null or empty Filename as well as for any extension not listed
                // above.
                return UpdateFileType.Unknown;
            }
        }

        /// <summary>
        /// Gets the filenames of locally downloaded files for a interim database update.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<string> InterimDatabaseFilenames
        {
            get
            {
                var filename = Filename;

                DateTime dbTimestamp;
                int numberOfFiles;

                if (GetInterimDatabaseInfo(out dbTimestamp, out numberOfFiles))
                {
                    // The release folder is named from this item's own timestamp; for example, an
                    // item dated 2019-12-01 gives "/DB201912/".
                    var releaseDb = string.Format("/DB{0}/", Timestamp.ToString("yyyyMM", CultureInfo.InvariantCulture));

                    // The path is rewritten only when it contains the release folder; otherwise
                    // the release file names are returned unchanged, even though an interim
                    // database was parsed.
                    if (filename.Contains(releaseDb))
                    {
                        var interimDb = string.Format("/DB{0}/INTERIM/", dbTimestamp.ToString("yyyyMM", CultureInfo.InvariantCulture));
                        // For example, "/DB201912/" with an interim dated 2019-11 becomes
                        // "/DB201911/INTERIM/", so the interim folder is named from the interim
                        // date, not the release date.
                        filename = filename.Replace(releaseDb, interimDb);

                        var extensionStart = filename.LastIndexOf(".001");
                        if (extensionStart > -1)
                        {
                            // Everything from ".001" to the end is replaced with the interim part
                            // count; for example, 3 parts give ".001-003", and a single part keeps
                            // plain ".001".
                            filename = filename.Replace(filename.Substring(extensionStart), numberOfFiles > 1 ? string.Format(".001-{0:D3}", numberOfFiles) : ".001");
                        }
                    }
                }

                return GenerateFilesNames(filename);
            }
        }

        /// <summary>
        /// Generates the list of files names that need to be downloaded for a database update.
        /// </summary>
        /// <param name="path">The base filename of the update.</param>
        /// <returns>A list of filenames.</returns>
        /// <remarks>
        /// This method was refactored to an iterator that performs lazy filename generation.
        /// </remarks>
        private IEnumerable<string> GenerateFilesNames(string path)
        {
            // The last ".001" is used, so an earlier ".001" inside a folder name does not split
            // the path.
            var splitIndex = path.LastIndexOf(".001");
            if (splitIndex > -1)
            {
                var pathWithoutExtension = path.Substring(0, splitIndex);
                // After splitting on '-', the second token is the part count; for example,
                // ".001-004" gives { ".001", "004" }.
                var extensionPart = path.Substring(splitIndex).Split('-');

                int numberOfFiles;
                // A count that does not parse falls through to the single-file branch, so the path
                // is returned as is.
                if (extensionPart.Length > 1 && int.TryParse(extensionPart[1], out numberOfFiles))
                {
                    // Files are split in multiple parts
                    // Hence the numbering goes from x.001 to x.nnn
                    foreach (var partNo in Enumerable.Range(1, numberOfFiles))
                    {
                        // For example, "x.001-003" yields x.001, x.002 and x.003; a count of 0
                        // yields no part files but still yields the .cfg and any RAR name.
                        yield return string.Format("{0}.{1:D3}", pathWithoutExtension, partNo);
                    }
                }
                else
                {
                    // Small files have no need for part numbers. The actual extension is .001 - e.g. x.001
                    // However .cfg files need to be listed here as well
                    yield return path;
                }

                // The .cfg file always has the same name as the file in the path
                yield return string.Format("{0}.{1}", pathWithoutExtension, "cfg");

                // The archive name is derived only when the path contains a "DB20" folder, that
                // is, a DByyyyMM folder.
                var pathName = pathWithoutExtension.LastIndexOf("DB20", StringComparison.OrdinalIgnoreCase);

                if (pathName > -1)
                {
                    // Keeps the path up to and including the 8-character DByyyyMM folder plus the
                    // character after it, then appends that folder name again with ".RAR"; for
                    // example, ".../DB201912/x" gives ".../DB201912/DB201912.RAR".
                    yield return string.Format("{0}{1}.{2}", pathWithoutExtension.Substring(0, pathName + 9), pathWithoutExtension.Substring(pathName, 8), "RAR");
                }
            }
            else
            {
                // A path without ".001" is treated as a single file, and no .cfg or archive name
                // is added.
                yield return path;
            }
        }

        /// <summary>
        /// Gets the timestamp of the interim database associated with this update item.
        /// </summary>
        [XmlIgnore]
        public DateTime InterimDatabaseTimestamp
        {
            get
            {
                DateTime timestamp;
                int numberOfFiles;

                // Falls back to the item's own Timestamp when EmbeddedDate holds no parsable
                // interim information.
                return GetInterimDatabaseInfo(out timestamp, out numberOfFiles) ? timestamp : Timestamp;
            }
        }

        /// <summary>
        /// Gets a value indicating whether an interim database is available for the current update item.
        /// </summary>
        [XmlIgnore]
        public bool IsInterimDatabaseAvailable
        {
            get
            {
                DateTime timestamp;
                int numberOfFiles;

                return GetInterimDatabaseInfo(out timestamp, out numberOfFiles);
            }
        }

        /// <summary>
        /// Returns the information related to an interim database contained within the current update item's <see cref="EmbeddedDate"/> property.
        /// </summary>
        /// <param name="databaseTimestamp">The timestamp of the interim database.</param>
        /// <param name="numberOfFiles">The number of files of the interim database.</param>
        /// <returns><c>true</c> if the specified information could be parsed from <see cref="EmbeddedDate"/>, otherwise <c>false</c>.</returns>
        private bool GetInterimDatabaseInfo(out DateTime databaseTimestamp, out int numberOfFiles)
        {
            databaseTimestamp = DateTime.MinValue;
            numberOfFiles = 0;

            if (!string.IsNullOrEmpty(EmbeddedDate))
            {
                // Splits on both ',' and '~'; the interim description is expected in the third
                // field.
                var embeddedTuple = EmbeddedDate.Split(new[] { ',', '~' });
                if (embeddedTuple.Length > 2 && !embeddedTuple[2].StartsWith("INTERIM NOT AVAILABLE", StringComparison.OrdinalIgnoreCase))
                {
                    // The third field is expected to look like "date( :count)"; splitting on "( :"
                    // and ")" leaves the date first and the part count second.
                    var interimTokens = embeddedTuple[2].Split(new[] { "( :", ")" }, StringSplitOptions.RemoveEmptyEntries);
                    if (interimTokens.Length > 1)
                    {
                        // Both the date and the count must parse; if the date parses but the count
                        // does not, the out values are left partly filled, and callers only rely
                        // on them when this returns true.
                        return DateTime.TryParse(interimTokens[0], CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out databaseTimestamp)
                               && int.TryParse(interimTokens[1], out numberOfFiles);
                    }
                }
            }

            // Returned for an empty EmbeddedDate, fewer than three fields, an "INTERIM NOT
            // AVAILABLE" marker, or fewer than two tokens.
            return false;
        }

        /// <summary>
        /// Gets the code of the database contained in the update file.
        /// </summary>
        [XmlIgnore]
        public string DatabaseCode
        {
            get
            {
                if (!string.IsNullOrEmpty(Filename))
                {
                    // Both '/' and '\\' are split on, so URL-style and Windows paths give the same
                    // folder name.
                    var tokens = Filename.Split('/', '\\');
                    var tokenCount = tokens.Length;

                    // Codes are located below the second to last item:
                    // e.g.: c:\directory_on_share\DBUS-EVVOTIA-BC-S3000\DATA.V0U
                    // will result in DBUS-EVVOTIA-BC-S3000 being returned
                    if (tokenCount > 1)
                        return tokens[tokenCount - 2];
                }
                // A bare filename with no folder gives null, and callers that call Equals on the
                // result will throw.
                return null;
            }
        }

        /// <summary>
        /// This method determines if the update is for the specified database.
        /// </summary>
        /// <param name="databaseCode">The database to test for.</param>
        /// <returns></returns>
        public bool HasDatabaseCode(string databaseCode)
        {
            // Must not be for quick updates
            if (!string.IsNullOrEmpty(Databases) || string.IsNullOrEmpty(Filename))
                return false;

            // DatabaseCode can still be null here for a filename without a folder, in which case
            // this call throws.
            return DatabaseCode.Equals(databaseCode, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Determines whether this instance is a database update for the specified <see cref="DatabaseInfo"/>.
        /// </summary>
        /// <param name="databaseInfo">The database info.</param>
        /// <returns>
        ///   <c>true</c> if the update is for the specified database, otherwise <c>false</c>.
        /// </returns>
        /// <remarks>
        /// This method is really only used with stats code.
        /// </remarks>
        public bool IsDatabaseUpdateFor(DatabaseInfo databaseInfo)
        {
            // A null Country is checked before MultiCountry is read on the next line.
            if (databaseInfo == null || databaseInfo.Country == null || !IsDatabaseUpdate)
                return false;

            // Since .cod files are located in different directories for Food&Ag, we need to ensure we can handle both scenarios in here
            return databaseInfo.Country.MultiCountry
                ? CountryCode.Equals(databaseInfo.Code, StringComparison.OrdinalIgnoreCase)
                : HasDatabaseCode(databaseInfo.Code);
        }

        /// <summary>
        /// Gets a value indicating whether this update is for a database.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is a database update; otherwise, <c>false</c>.
        /// </value>
        public bool IsDatabaseUpdate
        {
            // Any item without a Databases list counts as a database update, including volume and
            // model-mix files.
            get { return string.IsNullOrEmpty(Databases); }
        }

        /// <summary>
        /// Determines that the update will produce a change for a quick update database.
        /// </summary>
        /// <param name="databaseInfo">The database to check for.</param>
        /// <returns><c>true</c> if the update applies to a quick update database with the same Evvotia Code, otherwise <c>false</c>.</returns>
        /// <remarks>
        /// Quick update databases are prefixed and suffixed with special indicators
        /// and need to be stripped off in order to be compatible with database info.
        /// The format is: +{QU Prefix}_{Evvotia Code}(_{Country Variant}).
        /// For multi country databases the QU Prefix is omitted.
        /// Example for Global: +BC_R0_GLOBAL -> BC, +PC_GLOBAL_A -> PC_A
        /// Example for Europe: +BC_R0 -> BC, +PC_A -> PC_A
        /// </remarks>
        public bool HasQuickUpdateDatabase(DatabaseInfo databaseInfo)
        {
            if (!string.IsNullOrEmpty(Databases) && databaseInfo != null && databaseInfo.Country != null)
            {
                // Both Equals comparisons need databaseCode to be non-null.
                var databaseCode = databaseInfo.Type.GetDatabaseCode();
                // The database prefix is left out when the file's folder already names this
                // database, and for North America Food model-mix files; for example, prefix "BC"
                // and country code "R0" give "+BC_R0", and without the prefix they give "+R0".
                var withDatabaseCode = (!databaseCode.Equals(DatabaseCode, StringComparison.OrdinalIgnoreCase)
                                        && !(databaseInfo.Type == DatabaseType.NorthAmericaFood && FileType == UpdateFileType.ModelMixUpdate))
                    ? string.Format("{0}_", databaseCode)
                    : string.Empty;

                var countryCode = string.Format("+{0}{1}", withDatabaseCode, databaseInfo.Country.EvvotiaCode);

                // An exact, case-sensitive match against each comma-separated entry; empty entries
                // are dropped.
                return Databases.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Contains(countryCode);
            }

            return false;
        }

        /// <summary>
        /// Determines whether this item refers to an quick update for a specified database.
        /// </summary>
        /// <param name="databaseInfo">The database info to check for.</param>
        /// <param name="includeVolumesUpdates">if set to <c>true</c> [include volumes updates].</param>
        /// <returns>
        ///   <c>true</c> if this item refers to an quick update for a specified database, otherwise <c>false</c>.
        /// </returns>
        /// <remarks>
        /// For food type databases we must compare with the file type.
        /// </remarks>
        public bool IsDatabaseQuickUpdate(DatabaseInfo databaseInfo, bool includeVolumesUpdates)
        {
            // Each case below calls Equals on VehicleType, so a null VehicleType throws for the
            // North America vehicle types.
            if (databaseInfo == null)
                return false;

            switch (databaseInfo.Type)
            {
                case DatabaseType.NorthAmerica:
                case DatabaseType.NorthAmericaCommercial:
                    return string.IsNullOrEmpty(VolumeType) && VehicleType.Equals("Cars", StringComparison.OrdinalIgnoreCase) && HasQuickUpdateDatabase(databaseInfo);

                case DatabaseType.NorthAmericaTruck:
                case DatabaseType.NorthAmericaTruckCommercial:
                    return string.IsNullOrEmpty(VolumeType) && VehicleType.Equals("Commercials", StringComparison.OrdinalIgnoreCase) && HasQuickUpdateDatabase(databaseInfo);

                case DatabaseType.NorthAmericalMC:
                    // This type accepts every vehicle type except Agricultural, which belongs to
                    // the Ag case below.
                    return string.IsNullOrEmpty(VolumeType) && !VehicleType.Equals("Agricultural", StringComparison.OrdinalIgnoreCase) && HasQuickUpdateDatabase(databaseInfo);

                case DatabaseType.NorthAmericalAg:
                    return string.IsNullOrEmpty(VolumeType) && VehicleType.Equals("Agricultural", StringComparison.OrdinalIgnoreCase) && HasQuickUpdateDatabase(databaseInfo);

                case DatabaseType.UK:
                    return !String.IsNullOrEmpty(VolumeType) && FileType == UpdateFileType.VolumesUpdate && HasQuickUpdateDatabase(databaseInfo);

                case DatabaseType.NorthAmericaFood:
                    // Model-mix files always count for Food, while volume files count only when
                    // includeVolumesUpdates is set.
                    return !string.IsNullOrEmpty(VolumeType)
                        && (FileType == UpdateFileType.ModelMixUpdate || (includeVolumesUpdates && FileType == UpdateFileType.VolumesUpdate))
                        && HasQuickUpdateDatabase(databaseInfo);
            }

            // Database types without a case never have quick updates.
            return false;
        }
    }
}
