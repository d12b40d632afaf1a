/*
 * Tests the command helpers: a DelegateCommand gated by its predicate, the OK and Cancel commands
 * of a dialog view model, and property change notification on a wizard page.
 */
using System.Collections.Generic;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using Xunit;

namespace EVVOTIA.V5.Shared.UI.BaseVM.Tests
{
    public class CommandTests
    {
        [Fact]
        public void CommandRunsOnlyOnceItsPredicateAllows()
        {
            bool allowed = false;
            object received = null;
            int changes = 0;
            var command = new DelegateCommand(p => received = p, p => allowed);
            command.CanExecuteChanged += (s, e) => changes++;

            Assert.False(command.CanExecute(null));
            allowed = true;
            command.RaiseCanExecuteChanged();
            Assert.True(command.CanExecute(null));
            command.Execute("item");

            // Only the explicit RaiseCanExecuteChanged raised the event; neither the CanExecute
            // calls nor Execute did.
            Assert.Equal(1, changes);
            Assert.Equal("item", received);
        }

        /// <summary>
        /// OKCommand asks CanExecuteOkCommand, so Valid gates it.
        /// </summary>
        private class Dialog : ViewBaseModel<Dialog>
        {
            public bool Valid { get; set; }

            public override bool CanExecuteOkCommand(object parameter)
            {
                return Valid;
            }
        }

        [Fact]
        public void DialogCommandsRunTheViewsActions()
        {
            var actions = new List<string>();
            var dialog = new Dialog { OKAction = () => actions.Add("ok"), CloseAction = () => actions.Add("close") };

            Assert.False(dialog.OKCommand.CanExecute(null));
            dialog.Valid = true;
            Assert.True(dialog.OKCommand.CanExecute(null));
            dialog.OKCommand.Execute(null);
            // Cancel runs CloseAction after OK ran OKAction, and the list records that order.
            dialog.CancelCommand.Execute(null);

            Assert.Equal(new[] { "ok", "close" }, actions);
        }

        /// <summary>
        /// Overrides the page's members with fixed values; only the change notifications of the
        /// base class are tested.
        /// </summary>
        private class Page : WizardPageViewModelBase
        {
            public override string DisplayName => "Page";
            public override string DatabaseStatus => string.Empty;
            public override bool IsValid() => true;
            public override bool IsSingleSelection() => true;
        }

        [Fact]
        public void WizardPageRaisesEachRealChange()
        {
            var names = new List<string>();
            var page = new Page();
            page.PropertyChanged += (s, e) => names.Add(e.PropertyName);

            page.IsCurrentPage = true;
            // Setting the same value again raises nothing.
            page.IsCurrentPage = true;
            page.Step = 2;

            Assert.Equal(new[] { "IsCurrentPage", "Step" }, names);
        }
    }
}
