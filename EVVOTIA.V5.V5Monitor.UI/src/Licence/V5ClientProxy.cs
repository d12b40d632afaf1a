/*
 * Obtains a licence number and code by starting a licence-update executable from the configured
 * client path and reading its output over an anonymous pipe. The child receives an "L" argument
 * followed by the pipe's client handle; lines are skipped until one starts with SYNC, and the next
 * line is parsed as number:code. Any exception is logged and yields null.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using log4net;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Settings;


namespace EVVOTIA.V5.V5Monitor.UI.Licence
{
    /// <summary>
    /// Class to call EVVOTIA.V5.LicenceUpdate.exe
    /// </summary>
    public class V5ClientProxy
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private const string LicenceUpdate = "EVVOTIA.V5.LicenceUpdate.exe";

        /// <summary>
        /// Get Licence from Licence Update service 
        /// </summary>
        /// <returns>UserLicence</returns>
        public UserLicence GetLicence()
        {
            try
            {
                var processGetLicence = new Process();
                IJATOSettingsProvider settingsProvider = new EVVOTIASettingsProvider();
                var licencePath = settingsProvider.V5ClientPath;
                processGetLicence.StartInfo.FileName = Path.Combine(licencePath, LicenceUpdate);
                // The pipe is inbound for this process and its handle is inheritable, so the child
                // can open the client end from the handle string passed on its command line.
                using (var anonymousPipeServerStream = new AnonymousPipeServerStream(PipeDirection.In, HandleInheritability.Inheritable))
                {
                    processGetLicence.StartInfo.Arguments = "L " + anonymousPipeServerStream.GetClientHandleAsString();
                    // UseShellExecute must be false for the child to inherit the pipe handle.
                    processGetLicence.StartInfo.UseShellExecute = false;
                    processGetLicence.Start();

                    // Releasing this process's copy of the client handle after Start lets the
                    // reader see end of stream once the child closes its end.
                    anonymousPipeServerStream.DisposeLocalCopyOfClientHandle();
                    using (var streamReader = new StreamReader(anonymousPipeServerStream))
                    {
                         string line;
                         do
                         {
                             line = streamReader.ReadLine();
                         }
                         while (line != null && !line.StartsWith("SYNC"));
                         //continue reading
                         if (line != null && (line = streamReader.ReadLine()) != null)
                         {
                             var licenceDetails = line.Split(':');
                             // Example: "12345:ABCD" gives LicenceNo 12345 and LicenceCode "ABCD";
                             // a line without a colon or with a non-numeric first part throws and
                             // ends in null.
                             UserLicence result = new UserLicence { LicenceNo = int.Parse(licenceDetails[0]), LicenceCode = licenceDetails[1] };
                             return result;
                         }
                    }

                }
                // Reached only when no SYNC line or no following line arrives; a successful parse
                // returns above without waiting for the child.
                processGetLicence.WaitForExit();
                processGetLicence.Close();
            }
            catch (Exception ex)
            {
                Log.Error("Failed to get V5 Client licence", ex);
            }
            return null;
        }
    }
}
