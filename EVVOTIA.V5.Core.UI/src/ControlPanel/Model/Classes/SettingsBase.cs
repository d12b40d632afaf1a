/*
 * Base for control-panel settings pages that holds the settings provider and whether Excel is
 * running. Its helpers store and read values in the workbook source while Excel runs, and in the
 * user source otherwise.
 */
using EVVOTIA.V5.Shared.Settings;

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes
{
    public abstract class SettingsBase
    {
        protected IJATOSettingsProvider _settings;
        protected bool _excelRunning;

        protected SettingsBase(IJATOSettingsProvider settings, bool excelRunning)
        {
            _settings = settings;
            _excelRunning = excelRunning;
        }

        protected bool SaveUserSetting<T>(string section, string key, T value) where T : System.IConvertible
        {
            return _settings.Set(_excelRunning ? SourceSettings.Workbook : SourceSettings.User, section, key, value);
        }

        protected T LoadUserSetting<T>(string section, string key, T defaultValue = default(T), bool refreshWorkbook = true) where T : System.IConvertible
        {
            // By default the user value wins: it is read from the user source and copied into the
            // workbook source whatever _excelRunning is. Only with refreshWorkbook false does the
            // Excel flag choose the source.
            if (refreshWorkbook)
            {
                var value = _settings.Query(SourceSettings.User, section, key, defaultValue);
                _settings.Set(SourceSettings.Workbook, section, key, value);
                return value;
            }
            return _settings.Query(_excelRunning ? SourceSettings.Workbook : SourceSettings.User, section, key, defaultValue);
        }
    }
}
