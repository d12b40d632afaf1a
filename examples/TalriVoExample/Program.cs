using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Extensibility;
using Microsoft.Office.Core;
using Excel = Microsoft.Office.Interop.Excel;

namespace TalriVoExample
{
    /// <summary>
    /// Does Excel's part for the add-in TalriVo: creates TalriVo.Connect, connects it with Excel's
    /// application, reads its ribbon, calls its onLoad, then clicks controls as Excel does: the
    /// callback the ribbon XML names for the control (a menu's item is found in the XML the menu's
    /// getContent callback gives). Prints for each click whether the control is enabled, how the
    /// callback ended and the XLL macros it ran through Excel.
    /// Arguments: the control ids to click (default: one of each command).
    /// </summary>
    internal static class Program
    {
        /// <summary>The controls clicked: an id on the ribbon, or menu/item for an item of a dynamic menu (menu/ for its first item).</summary>
        private static readonly string[] Clicks =
        {
            "EvvotiaNew", "EvvotiaQuery", "EvvotiaChoose", "EvvotiaOrganise", "EvvotiaDatabase", "EvvotiaControlPanel",
            "EvvotiaRefresh2", "EvvotiaOutputMenu/EvvotiaHorizontal", "EvvotiaOutputMenu/EvvotiaVertical",
            "EvvotiaColWidthAuto", "EvvotiaColWidthLarger", "EvvotiaColWidthSmaller", "EvvotiaModesMenu/EvvotiaNormalMode",
            "EvvotiaModesMenu/EvvotiaCompareMode", "EvvotiaModesMenu/EvvotiaExceptionMode",
            "EvvotiaCreateBasketMenu/EvvotiaKeepHighlighted", "EvvotiaCreateBasketMenu/EvvotiaRemoveHighlighted",
            "EvvotiaOptionViewer", "BuildAdd", "BuildDel", "UdvAdd", "UdvEdit", "UdvDel", "UdvCommit",
            "EvvotiaSegmentMenu/EvvotiaSegmentManager", "EvvotiaWLTP", "EvvotiaWLTPRemove", "EvvotiaWLTPV5Monitor",
            "EvvotiaWLTPHelp", "EvvotiaV5MonitorMenu/EvvotiaShowNotification", "EvvotiaV5MonitorMenu/EvvotiaExportNotification",
            "EvvotiaLicensingMenu/EvvotiaInstallLicence", "EvvotiaLicensingMenu/EvvotiaRequestLicence",
            "EvvotiaLicensingMenu/EvvotiaManualValidateLicence", "EvvotiaHelpMenu/EvvotiaUserManual",
            "EvvotiaSystemDiag", "EvvotiaHelpMenu/EvvotiaAbout", "EvvotiaHelpMenu/EvvotiaSearchKnowledge",
            "EvvotiaHelpMenu/EvvotiaOpenSupportCase", "EvvotiaProceduresMenu/", "EvvotiaVFReportMenu/", "EvvotiaSave",
            "BuildAuto", "EvvotiaManageMenu/EvvotiaValueManager"
        };

        private static int Main(string[] args)
        {
            log4net.Config.XmlConfigurator.Configure();
            var excel = new Excel.Application();
            var addIn = new TalriVo.Connect();
            Array custom = new object[0];
            addIn.OnConnection(excel, ext_ConnectMode.ext_cm_Startup, addIn, ref custom);

            XDocument ribbon = XDocument.Parse(addIn.GetCustomUI("Microsoft.Excel.Workbook"));
            Call(addIn, (string)ribbon.Root.Attribute("onLoad"), new RibbonUI());
            Console.WriteLine("Excel {0}: TalriVo connected, its ribbon read ({1} controls) and loaded",
                excel.Version, ribbon.Descendants().Count(e => e.Attribute("id") != null));

            foreach (string click in args.Length > 0 ? args : Clicks)
            {
                int macros = excel.MacroCalls.Count;
                string outcome;
                try
                {
                    outcome = Click(addIn, ribbon, click);
                }
                catch (Exception e)
                {
                    outcome = Describe(e);
                }
                Console.WriteLine("{0}: {1}", click, outcome);
                foreach (Excel.MacroCall call in excel.MacroCalls.Skip(macros))
                {
                    Console.WriteLine("    Run {0}({1})", call.Macro, string.Join(", ", call.Arguments));
                }
            }

            addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            return 0;
        }

        /// <summary>
        /// Clicks the control as Excel does: a menu's item is found in the content its menu's
        /// getContent callback gives when it opens; a disabled control (getEnabled) is not run;
        /// an enabled one runs its onAction callback.
        /// </summary>
        private static string Click(TalriVo.Connect addIn, XDocument ribbon, string click)
        {
            string[] path = click.Split('/');
            XElement element = ribbon.Descendants().FirstOrDefault(e => (string)e.Attribute("id") == path[0]);
            if (element != null && path.Length > 1)
            {
                if (!(bool)(Call(addIn, (string)element.Attribute("getEnabled"), new RibbonControl(path[0])) ?? true))
                    return "menu disabled, not opened";
                var content = (string)Call(addIn, (string)element.Attribute("getContent"), new RibbonControl(path[0]));
                element = string.IsNullOrEmpty(content) ? null : XDocument.Parse(content).Descendants().FirstOrDefault(e =>
                    e.Attribute("onAction") != null && (path[1].Length > 0 ? (string)e.Attribute("id") == path[1] : !((string)e.Attribute("id")).EndsWith("Help")));
            }
            if (element == null)
                return "not on the ribbon";

            var control = new RibbonControl((string)element.Attribute("id"));
            string label = (string)Call(addIn, (string)element.Attribute("getLabel"), control) ?? (string)element.Attribute("label");
            if (!(bool)(Call(addIn, (string)element.Attribute("getEnabled"), control) ?? true))
                return string.Format("\"{0}\" disabled, not run", label);
            // A check box's callback also takes its new state; a button's only the control.
            Call(addIn, (string)element.Attribute("onAction"), control, true);
            return string.Format("\"{0}\" run", label);
        }

        /// <summary>Calls the add-in's callback by the name the ribbon gives, as Excel does; null when the ribbon names none.</summary>
        private static object Call(TalriVo.Connect addIn, string callback, params object[] arguments)
        {
            if (callback == null)
                return null;
            MethodInfo method = typeof(TalriVo.Connect).GetMethods().FirstOrDefault(m => m.Name == callback && m.GetParameters().Length == arguments.Length)
                ?? typeof(TalriVo.Connect).GetMethods().First(m => m.Name == callback && m.GetParameters().Length == 1);
            try
            {
                return method.Invoke(addIn, arguments.Take(method.GetParameters().Length).ToArray());
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        /// <summary>
        /// How a callback failed. A command that reaches a WPF window or message cannot go on under
        /// Mono, which has no WPF (PresentationFramework).
        /// </summary>
        private static string Describe(Exception e)
        {
            for (Exception inner = e; inner != null; inner = inner.InnerException)
            {
                if (inner.Message.Contains("PresentationFramework") || inner.Message.Contains("PresentationCore") || inner.Message.Contains("WindowsBase"))
                    return "opens a WPF window (no WPF here)";
            }
            Exception cause = e.GetBaseException();
            return cause.GetType().Name + ": " + cause.Message.Split('\n')[0];
        }

        private class RibbonControl : IRibbonControl
        {
            public RibbonControl(string id) { Id = id; }
            public string Id { get; }
        }

        private class RibbonUI : IRibbonUI
        {
            public void Invalidate() { }
            public void InvalidateControl(string controlId) { }
        }
    }
}
