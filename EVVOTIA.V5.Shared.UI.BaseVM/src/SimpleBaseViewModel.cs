/*
 * Supplies a dialog-style view model whose constructor binds help, OK and cancel commands to
 * overridable handlers. The OK and cancel handlers do nothing except invoke the OKAction or
 * CloseAction delegate that a host assigns, so the owner of the window decides what confirming or
 * closing means. Derived classes change behavior by overriding the handlers, and report property
 * changes through NotifyPropertyChanged.
 */
using System;
using System.ComponentModel;
using EVVOTIA.V5.Shared.UI.BaseVM.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;

namespace EVVOTIA.V5.Shared.UI.BaseVM.ViewModel
{
    internal class SimpleBaseViewModel : INotifyPropertyChanged
    {
        #region Constructor
        public SimpleBaseViewModel()
        {
            // The commands are built from method groups on this instance, so when a command fires,
            // any override of its handler in a derived class is what runs.
            HelpCommand = new DelegateCommand(ExecuteHelpCommand);
            OKCommand = new RelayCommand<SimpleBaseViewModel>(ExecuteOKCommand,CanExecuteOkCommand);
            CancelCommand = new DelegateCommand(ExecuteCancelCommand);
        }
        #endregion

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                // Raised only when at least one handler is subscribed; with no subscribers the
                // call does nothing.
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion


        #region Properties

        public DelegateCommand HelpCommand { get; set; }


        /// <summary>
        /// When the object is instantiated it's automatically bound to the command
        /// </summary>
        protected virtual void ExecuteHelpCommand(object parameter)
        {

        }

        public RelayCommand<SimpleBaseViewModel> OKCommand { get; set; }

        /// <summary>
        /// What happens when the command is invoked
        /// </summary>
        protected virtual void ExecuteOKCommand(object parameter)
        {

			if (OKAction != null)
			{
			    OKAction();
			}

        }

        /// <summary>
        /// Whether the command can execute
        /// </summary>
        protected virtual bool CanExecuteOkCommand(object parameter)
        {
            // Always true, so the OK command stays enabled unless a derived class overrides this.
            return true;            
        }

       
        public DelegateCommand CancelCommand { get; set; }

        protected virtual void ExecuteCancelCommand(object parameter)
        {
			// If no host has assigned CloseAction, cancelling has no effect.
			if (CloseAction != null)
			{
			    CloseAction();
			}

        }
        public Action CloseAction { get; set; }
        public Action OKAction { get; set; }

        #endregion
    }
}
