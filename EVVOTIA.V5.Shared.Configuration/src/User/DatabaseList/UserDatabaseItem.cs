/*
 * Plain data holder pairing a DatabaseInfo with a subject group number and the time it was last
 * accessed.
 */
using System;
using System.Configuration;
using System.Security;
using EVVOTIA.V5.Shared.Model;


namespace EVVOTIA.V5.Shared.Configuration.User.DatabaseList
{
    public class UserDatabaseItem
    {

        public DatabaseInfo DatabaseInfo { get; set; }

        public int SubjectGroup { get; set; }

        public DateTime LastAccessed { get; set; }
    }
    
}
