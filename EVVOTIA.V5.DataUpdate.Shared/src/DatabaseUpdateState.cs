namespace EVVOTIA.V5.DataUpdate.Shared
{
    /// <summary>
    /// Where a database stands in the download and install flow. The service shows the furthest
    /// state of its download, install and update-install jobs (it compares them with >=), so the
    /// values follow the flow: idle, started, the downloads, the database install, the updates,
    /// premark, uninstall; the user-data operations come last. The service and the UI name one
    /// step in several ways; each spelling is a same-value alias.
    /// </summary>
    public enum DatabaseUpdateState
    {
        /// <summary>Idle: nothing to do, or the last run has finished.</summary>
        Complete = 0,
        Initialising = Complete,
        Ready = Complete,
        Waiting = Complete,
        NoUpdates = Complete,
        UpdateUndefined = Complete,
        UpdateCompleted = Complete,
        StalledScheduledToUpdate = Complete,

        /// <summary>Started by the user or a schedule; the next status check runs the flow.</summary>
        Started,
        DownloadStopping,
        InstallStopping,
        DatabaseUpdateCancel,

        // Downloads
        DownloadRetryPending,
        WaitingToDownloadDatabase,
        DownloadPending = WaitingToDownloadDatabase,
        DownloadingInstaller,
        Downloading = DownloadingInstaller,
        WaitingToDownloadUpdate,
        DownloadingUpdate,
        DownloadingUpdates = DownloadingUpdate,

        // The database install
        WaitingToInstallDatabase,
        Downloaded = WaitingToInstallDatabase,
        InstallingScheduled,
        Installing = InstallingScheduled,
        DatabaseProcessUpdating = InstallingScheduled,
        InstallingDatabase,
        InstallingCompleted = InstallingDatabase,
        Installed = InstallingDatabase,

        // The quick updates
        WaitingToInstallUpdate,
        InstallingUpdates = WaitingToInstallUpdate,
        ApplyQuickUpdateManual = WaitingToInstallUpdate,
        UpdatedDatabase,
        UpdateInstalled = UpdatedDatabase,
        QuickUpdatedManual = UpdatedDatabase,

        // Premark
        WaitingToPremarkDatabase,
        PremarkingScheduled,
        Premarking = PremarkingScheduled,
        PremarkingCompleted,

        // Uninstall
        Uninstalling,
        DatabaseProcessUninstalling = Uninstalling,
        Uninstalled,

        // User data: export
        ExportingUDVs,
        ExportingUDVsFinished,
        ExportingQueries,
        ExportingQueriesFinished,
        ExportingSegments,
        ExportingSegmentsFinished,
        ExportingTrimNotes,
        ExportedTrimNotes,
        ExportingAssetPhotos,
        ExportedAssetPhotos,
        ExportingAssetSubscription,
        ExportedAssetSubscription,

        // User data: import
        ImportingUdvs,
        ImportUdvsSuccess,
        ImportingQueries,
        ImportQueriesSuccess,
        ImportingSegments,
        ImportSegmentsSuccess,
        ImportingTrimNotes,
        ImportedTrimNotes,
        ImportingAssetPhotos,
        ImportedAssetPhotos,
        ImportingAssetSubscription,
        ImportedAssetSubscription,

        // User data: delete
        DeletingUDVs,
        DeletedUDVs,
        DeletingQueries,
        DeletedQueries,
        DeletingSegments,
        DeletedSegments,
        DeletingTrimNotes,
        DeletedTrimNotes,
        DeletingAssetPhotos,
        DeletedAssetPhotos,
        DeletingAssetSubscription,
        DeletedAssetSubscription
    }
}
