/*
 * Each test starts the Connect add-in the way Excel does at startup, through OnConnection in
 * startup mode, then checks the macro calls that Excel records and the ribbon's enabled callback.
 * Every test makes its own Excel.Application, so recorded calls never carry over between tests.
 */
using System;
using System.Linq;
using Extensibility;
using Microsoft.Office.Core;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace TalriVo.Tests
{
    /// <summary>The add-in started as Excel starts it, with no valid licence installed.</summary>
    public class ConnectTests
    {
        /// <summary>
        /// A ribbon control with only an Id, enough to hand to the add-in's enabled and command
        /// callbacks.
        /// </summary>
        private class Control : IRibbonControl
        {
            public string Id { get; set; }
        }

        private static Connect Start(Excel.Application excel)
        {
            var addIn = new Connect();
            // OnConnection takes its custom array by ref, so an empty one is passed.
            Array custom = new object[0];
            addIn.OnConnection(excel, ext_ConnectMode.ext_cm_Startup, addIn, ref custom);
            return addIn;
        }

        [Fact]
        public void WithoutAValidLicenceTheXllIsNotInitialisedAndOnlyTheLicenceRequestIsEnabled()
        {
            var excel = new Excel.Application();
            Connect addIn = Start(excel);

            Assert.DoesNotContain(excel.MacroCalls, c => c.Macro == "g_fnInitialise");
            Assert.False(addIn.EvvotiaAddInGetEnabled(new Control { Id = "EvvotiaQuery" }));
            Assert.True(addIn.EvvotiaAddInGetEnabled(new Control { Id = "EvvotiaRequestLicence" }));
        }

        [Fact]
        public void AClickRunsTheXllMacroOfItsControlBetweenTheLayoutAndTheDisplay()
        {
            var excel = new Excel.Application();
            Start(excel).EvvotiaAddInCommand(new Control { Id = "BuildAuto" });

            Assert.Equal(new[] { "g_fnSetCurrentRowHeightAndWrapMode", "g_fnAutoBuild", "g_fnShowDisplay" }, excel.MacroCalls.Select(c => c.Macro));
        }

        [Fact]
        public void AProcedureItemRunsTheProcedureItsIdNames()
        {
            var excel = new Excel.Application();
            // The expected argument "Fleet.xla,RunFleet" is this id with its "EvvotiaProc_" prefix
            // dropped and the double underscore turned into a comma.
            Start(excel).EvvotiaAddInCommand(new Control { Id = "EvvotiaProc_Fleet.xla__RunFleet" });

            Assert.Equal("g_fnCallProcedure", excel.MacroCalls[0].Macro);
            Assert.Equal(new object[] { "Fleet.xla,RunFleet" }, excel.MacroCalls[0].Arguments);
        }
    }
}
