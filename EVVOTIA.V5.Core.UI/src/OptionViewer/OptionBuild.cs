/*
 * Turns single-option build and unbuild calls into bulk calls. Each bulk call stores the helper,
 * the mode and the option list in instance fields, then passes the helper's vehicle method,
 * BuildOption or UnbuildOption, to DoBuildOrUnBuild. Because that state lives on the instance,
 * each call replaces the values of the call before it.
 */
using System.Collections.Generic;
using EVVOTIA.V5.Core.Api.Interface;

namespace EVVOTIA.V5.Core.UI.OptionViewer
{
    /// <summary>
    /// Builds or unbuilds options on the helper's vehicle; a conflict is asked through
    /// HandleBuildWarning.
    /// </summary>
    public partial class OptionBuild
    {
        public void BuildOption(IOption option, HelperViewModel helper)
        {
            BuildInBulk(new List<IOption> { option }, helper);
        }

        public void UnBuildOption(IOption option, HelperViewModel helper)
        {
            UnbuildInBulk(new List<IOption> { option }, helper);
        }

        public void BuildInBulk(List<IOption> options, HelperViewModel helper)
        {
            _helper = helper;
            _buildMode = BuildMode.Build;
            // The caller's list is stored by reference, not copied.
            _optionsToBuildOrUnbuild = options;
            DoBuildOrUnBuild(_helper._vehicle.BuildOption);
        }

        public void UnbuildInBulk(List<IOption> options, HelperViewModel helper)
        {
            _helper = helper;
            _buildMode = BuildMode.UnBuild;
            _optionsToBuildOrUnbuild = options;
            DoBuildOrUnBuild(_helper._vehicle.UnbuildOption);
        }
    }
}
