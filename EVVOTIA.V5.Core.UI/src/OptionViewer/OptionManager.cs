/*
 * Applies option builds or unbuilds in bulk across several vehicles and handles the warning dialog
 * raised for an option's relationships. OptionManager passes the build or unbuild routine of a new
 * OptionBuild to Execute, which runs it for each vehicle through one shared HelperViewModel and
 * then triggers a refresh. OptionBuild hands its pending options and its warning handler to the
 * routine; the handler opens a modal dialog and reports through BuildWarningCancelled whether the
 * user picked options.
 */
using System.Collections.Generic;
using System.Linq;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles;
using EVVOTIA.V5.Core.UI.ErrorHandling;
using System;
using EVVOTIA.V5.Core.UI.OptionViewer.Warning;

namespace EVVOTIA.V5.Core.UI.OptionViewer
{
    public static class OptionManager
    {
        public static void Build(OptionBuilderParameters param)
        {
            var opt = new OptionBuild();
            Execute(param, opt.BuildInBulk);
        }

        public static void UnBuild(OptionBuilderParameters param)
        {
            var opt = new OptionBuild();
            Execute(param, opt.UnbuildInBulk);
        }

        private static void Execute(OptionBuilderParameters param, Action<List<IOption>, HelperViewModel> action)
        {
            // One helper serves every vehicle; only its _vehicle is replaced before each call, so
            // each action works with the vehicle of the current entry.
            var helper = new HelperViewModel(new OptionViewerParameters { Owner = param.Owner, Vehicle = param.Vehicle });

            param.VehiclesToBuildOrUnbuild.ForEach(v =>
            {
                helper._vehicle = v.Key;
                action(v.Value, helper);
            });
            // The refresh runs once after all vehicles have been processed, and only when a
            // callback was supplied.
            if (param.RefreshData != null)
                param.RefreshData();
        }
    }

    public partial class OptionBuild
    {
        List<IOption> _optionsToBuildOrUnbuild = new List<IOption>();
        private BuildMode _buildMode;
        private HelperViewModel _helper;

        public bool BuildWarningCancelled { get; set; }

        private bool DoBuildOrUnBuild(Action<IEnumerable<IOption>, OptionBuildWarning> method)
        {
            return ExecuteSafely.Catch(() =>
            {
                // The routine receives the handler so it can ask the user mid-run; the result is
                // whether the most recent warning ended cancelled.
                method(_optionsToBuildOrUnbuild, HandleBuildWarning);
                return BuildWarningCancelled;
            }, () =>
            {
                // The notification chosen depends on whether the passed routine's method name is
                // UnbuildOption.
                var languageManger = method.Method.Name.Equals("UnbuildOption") ? 5140 : 5139;
                StylesManager.ShowNotification(IntPtr.Zero, languageManger, Environment.NewLine,
                    LanguageManager.GetLanguageString("KeyBulkBuildingOrUnbuilding"));
                return false;
            });
        }

        public bool HandleBuildWarning(IOption option, IOptionRelationship optionRelationship, out List<IOption> optionsToBuild)
        {
            List<IOption> selectedOptions = null;
            ExecuteSafely.Catch(() =>
            {
                // Starts out cancelled, so closing the dialog without confirming a selection keeps
                // the warning cancelled.
                BuildWarningCancelled = true;
                // An option that is already built while in Build mode is shown as an unbuild, e.g.
                // BUILT with Build gives UnBuild; otherwise the current mode is kept.
                var buildMode = option.BuildState == OptionBuildState.BUILT && _buildMode == BuildMode.Build ? BuildMode.UnBuild : _buildMode;
                var viewModel = Warning.BuildViewModel.Get(_helper.ShortDescription, option, optionRelationship, buildMode,
                    _helper._alternateOptionName, _helper._showAttributes);
                viewModel.DoOnOK = sO =>
                                       {
                                           if (sO.Count() > 0)
                                           {
                                               selectedOptions = sO;
                                               BuildWarningCancelled = false;
                                           }
                                           else
                                           {
                                               // Confirming with nothing selected shows a
                                               // notification and leaves the warning cancelled.
                                               StylesManager.ShowNotification(IntPtr.Zero, 34124);
                                           }
                                       };
                // The waiting dialog is hidden while the modal build window is open and shown
                // again once that window closes.
                WaitingDialogHandler.Hide();
                StylesManager.Show<BuildViewModel, BuildWindow>(null, viewModel, showInTaskBar: false);
                WaitingDialogHandler.Show();
            }, () =>
            {
                BuildWarningCancelled = false;
            });
            optionsToBuild = selectedOptions;
            return !BuildWarningCancelled;
        }
    }
}
