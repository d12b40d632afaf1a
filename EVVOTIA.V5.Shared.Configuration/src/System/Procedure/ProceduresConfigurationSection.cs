/*
 * Section whose empty-named, required default collection lets <procedure> elements sit directly
 * under the section element; ProcedureManager reads it through Procedures.
 */
using System.Configuration;

namespace EVVOTIA.V5.Shared.Configuration.System.Procedure
{
    public class ProceduresConfigurationSection : ConfigurationSection
    {
        private const string ProceduresProperty = "";

        [ConfigurationProperty(ProceduresProperty, IsRequired = true, IsKey = false, IsDefaultCollection = true)]
        public ProcedureCollection Procedures
        {
            get { return (ProcedureCollection)base[ProceduresProperty]; }
            set { base[ProceduresProperty] = value; }
        }
    }
}
