/*
 * Holds monitor settings as a data contract: per-category flags for showing pop-ups and for
 * relaying notifications, relay server details, update checking, consent and the installation id.
 * Only members marked DataMember are serialized.
 */
using System;
using System.Runtime.Serialization;
// ReSharper disable once CheckNamespace

namespace EVVOTIA.V5.V5Monitor.Shared
{
    [DataContract]
    public class V5MonitorConfiguration
    {
        [DataMember]
        public bool IsAdmin { get; set; }
        [DataMember]
        public int ShowTime { get; set; }
        [DataMember]
        public bool PopupLicenceNotification { get; set; }
        [DataMember]
        public bool PopupDataUpdateNotification { get; set; }
        [DataMember]
        public bool PopupQuickUpdateNotification { get; set; }
        [DataMember]
        public bool PopupSystemNotification { get; set; }
        [DataMember]
        public bool PopupWLTPNotification { get; set; }
        [DataMember]
        public bool PopupLicensedProcedureNotification { get; set; }
        [DataMember]
        public bool PopupV5UpdateNotification { get; set; }
        /// <summary>
        /// The validation time crosses the contract as UTC but is kept as local time; e.g. at
        /// UTC+2, a ValidateTime of 12:00 serializes as 10:00. A value of Unspecified kind is read
        /// as local by the getter and as UTC by the setter.
        /// </summary>
        [DataMember]
        public DateTime ValidateTimeUTC
        {
            get { return this.ValidateTime.ToUniversalTime(); }
            set { this.ValidateTime = value.ToLocalTime(); }
        }
        /// <summary>
        /// Neither this nor LastValidation is a data member, so LastValidation never travels with
        /// the contract and ValidateTime does so only through ValidateTimeUTC.
        /// </summary>
        public DateTime ValidateTime { get; set; }
        public DateTime LastValidation { get; set; }

        [DataMember] 
        public string KeepNotifications { get; set; }

        [DataMember]
        public bool CheckForV5Updates { get; set; }

        [DataMember]
        public bool RelayNotifications { get; set; }

        [DataMember]
        public string RelayServer { get; set; }

        [DataMember]
        public int RelayPort { get; set; }

        [DataMember]
        public int RelayRetryInterval { get; set; }

        [DataMember]
        public bool RelayLicenceNotification { get; set; }

        [DataMember]
        public bool RelayDataUpdateNotification { get; set; }

        [DataMember]
        public bool RelayQuickUpdateNotification { get; set; }

        [DataMember]
        public bool RelaySystemNotification { get; set; }

        [DataMember]
        public bool RelayWLTPNotification { get; set; }

        [DataMember]
        public bool RelayLicensedProcedureNotification { get; set; }

        [DataMember]
        public bool RelayV5UpdateNotification { get; set; }

        /// <summary>
        /// Nullable, so an unset consent stays distinct from an explicit false.
        /// </summary>
        [DataMember]
        public Nullable<bool> NotificationConsent { get; set; }
        
        [DataMember]
        public string InstallationId { get; set; }

    }
}
