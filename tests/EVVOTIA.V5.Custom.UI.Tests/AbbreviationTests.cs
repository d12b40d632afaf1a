/*
 * Checks that the abbreviations view model's remove command deletes the selected entry from the
 * list it was given, not another: removing the second of two leaves exactly the first instance.
 */
using System.ComponentModel;
using Xunit;

namespace EVVOTIA.V5.Custom.UI.Tests
{
    public class AbbreviationTests
    {
        [Fact]
        public void RemovingAnAbbreviationRemovesTheSelectedEntry()
        {
            var list = new BindingList<TalvedexValueAnalysisTranslation>
            {
                new TalvedexValueAnalysisTranslation { STranslationType = "A" },
                new TalvedexValueAnalysisTranslation { STranslationType = "A" },
            };
            var vm = new TalvedexVA_Category_AbbrieviationsViewModel("KeyAbbreviations", list, "A");
            var kept = list[0];

            vm.SelectedValue = list[1];
            vm.RemoveEntryCommand.Execute(null);

            Assert.Same(kept, Assert.Single(list));
        }
    }
}
