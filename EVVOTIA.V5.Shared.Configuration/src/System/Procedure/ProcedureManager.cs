/*
 * Reads the procedures section from the system configuration and looks up the display name and
 * description of a procedure, identified by file and method, in a requested language. When nothing
 * matches, the ref arguments keep their values and the result is false.
 */
using System.Collections;
using System.Collections.Generic;
using System.Configuration;

namespace EVVOTIA.V5.Shared.Configuration.System.Procedure
{
    public class ProcedureManager
    {
        private ProceduresConfigurationSection _configSection;

        public static IEnumerable<Procedure> LicensedProcedures { get; set; }

        public ProcedureManager()
            : this("procedures")
        {
        }

        public ProcedureManager(string configSection)
        {
            var configuration = ConfigurationSystem.GetSystemConfiguration();
            var section = configuration.GetSection(configSection);

            // Otherwise _configSection stays null, and every translation lookup returns false.
            if (section != null && section is ProceduresConfigurationSection)
            {
                _configSection = configuration.GetSection(configSection) as ProceduresConfigurationSection;
            }
        }

        

        public bool GetProcedureTranslation(string file, string method, string isoLanguage, 
            ref string displayName, ref string description)
        {
            if (_configSection != null && _configSection.Procedures.Count > 0)
            {
                // ProcedureCollection lowercases this key, so file and method match regardless of
                // case.
                var item = _configSection.Procedures[file + ":" + method];

                if (item != null)
                {
                    var textItem = item.Texts[isoLanguage];

                    // Falls back to en-IN only when the requested language has no entry; if en-IN
                    // is missing too, the result is false.
                    if (textItem == null)
                    {
                        textItem = item.Texts["en-IN"];
                    }

                    if (textItem != null)
                    {
                        displayName = textItem.DisplayName;
                        description = textItem.Description;
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
