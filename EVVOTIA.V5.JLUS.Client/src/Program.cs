/*
 * Entry point: configures log4net from the application configuration, logs the invocation and runs
 * JlusCommand, whose result becomes the process exit code.
 */
using System;

namespace EVVOTIA.V5.JLUS.Client
{
    public class Program
    {
        /// <summary>
        /// Shared logger used by the other classes; it is only valid after Main has configured it.
        /// </summary>
        public static log4net.ILog Log;

        public static void Main(string[] args)
        {
            // The exit code starts at 1, so both the early return and a caught exception end the
            // process with 1.
            Environment.ExitCode = 1;

            try
            {
                log4net.Config.XmlConfigurator.Configure();
                Log = log4net.LogManager.GetLogger("JLUS Client");
            }
            catch
            {
                Console.Error.WriteLine("An exception was generated while trying to create the error log.");
                return;
            }

            try
            {
                // Line breaks are flattened and the text is HTML-encoded, so the command line is
                // logged as a single line.
                Log.InfoFormat("Invoked with {0} parameters: {1}", args.Length, System.Web.HttpUtility.HtmlEncode(Environment.CommandLine.Replace('\n', ' ').Replace('\r', ' ')));

                Environment.ExitCode = JlusCommand.Execute(args);
            }
            catch (Exception ex)
            {
                Log.Fatal("An exception was generated.", ex);
            }
        }
    }
}
