using System.Collections.Generic;
using System.ServiceModel;

namespace EVVOTIA.V5.Shared.Model
{
    /// <summary>
    /// The installed databases, as the Data Update service lists them.
    /// </summary>
    [ServiceContract]
    public interface IDatabaseConfigurationService
    {
        [OperationContract]
        List<DatabaseConfig> GetDatabases(int licenceNumber);
    }

    /// <summary>
    /// The licence the Data Update service holds.
    /// </summary>
    [ServiceContract]
    public interface IDataUpdateGetLicence
    {
        [OperationContract]
        UserLicence GetLicence();
    }

    /// <summary>
    /// The proxy settings the Data Update service uses.
    /// </summary>
    [ServiceContract]
    public interface IDataUpdateGetProxy
    {
        [OperationContract]
        UserProxyDTO GetProxy();
    }
}
