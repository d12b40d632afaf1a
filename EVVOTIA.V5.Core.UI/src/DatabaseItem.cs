/*
 * Describes a database entry with its subject group and last access time, as used for the list of
 * recently used databases. Unlike the other item classes, every setter raises its change
 * notification even when the new value equals the old one.
 */
using System;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;

namespace EVVOTIA.V5.Core.UI
{
    public class DatabaseItem : Notifier
    {
        private IDatabase _database;
        private int _subjectGroupCode;
        private string _subjectGroupName;
        /// <summary>
        /// Holds default(DateTime), which is DateTime.MinValue, until LastAccessed is set.
        /// </summary>
        private DateTime _lastAccessed;

        public IDatabase Database
        {
            get
            {
                return _database;
            }

            set
            {
                // No equality check here, so assigning the same database still notifies bound
                // views.
                _database = value;
                OnPropertyChanged(nameof(Database));
            }
        }

        public int SubjectGroupCode
        {
            get
            {
                return _subjectGroupCode;
            }

            set
            {
                _subjectGroupCode = value;
                OnPropertyChanged(nameof(SubjectGroupCode));
            }
        }

        public string SubjectGroupName
        {
            get
            {
                return _subjectGroupName;
            }

            set
            {
                _subjectGroupName = value;
                OnPropertyChanged(nameof(SubjectGroupName));
            }
        }

        public DateTime LastAccessed
        {
            get
            {
                return _lastAccessed;
            }

            set
            {
                _lastAccessed = value;
                OnPropertyChanged(nameof(LastAccessed));
            }
        }
    }
}
