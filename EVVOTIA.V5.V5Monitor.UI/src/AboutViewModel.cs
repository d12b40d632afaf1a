/*
 * Exposes a year for an About view, taken from the creation time of the executing assembly's file,
 * and falls back to the current year if that lookup throws.
 */
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using log4net;
using System;
using System.IO;
using System.Reflection;

namespace EVVOTIA.V5.V5Monitor.UI
{
    /// <summary>
    /// AboutViewModel class.
    /// </summary>
    public class AboutViewModel : ViewBaseModel<AboutViewModel>
    {

        /// <summary>
        /// Get frameworks app build year
        /// </summary>
        public string BuildYear
        {
            get
            {
                string buildYear;
                try
                {
                    // The year comes from the file system's creation time of the assembly file, so
                    // it reflects when that file was created on disk rather than anything recorded
                    // inside the assembly.
                    buildYear = File.GetCreationTime(Assembly.GetExecutingAssembly().Location).Year.ToString();
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to get build date " + ex.Message, ex);
                    // Any failure while reading the location or file time falls back to the
                    // current local year, so the getter still returns a year.
                    buildYear = DateTime.Now.Year.ToString();
                }
                return buildYear;
            }
        }
    }
}
