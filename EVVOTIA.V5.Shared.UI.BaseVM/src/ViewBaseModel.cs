/*
 * Generic dialog view model that creates OK, cancel and help commands in its constructor and
 * routes them to virtual handlers. The OK and cancel handlers only invoke the OKAction and
 * CloseAction delegates that the hosting window sets, while CanExecuteOkCommand decides whether OK
 * is enabled. The command properties have private setters, so the bindings created here stay fixed
 * for the object's lifetime.
 */
using System;
using System.ComponentModel;
using EVVOTIA.V5.Shared.UI.BaseVM.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using System.Reflection;
using System.Runtime.CompilerServices;
using log4net;


namespace EVVOTIA.V5.Shared.UI.BaseVM.ViewModel
{
    public class ViewBaseModel<T> : INotifyPropertyChanged, ICloseAction
    {
        #region Constructor
        public ViewBaseModel()
        {
            
            // Handlers are passed as method groups on this instance, so overrides in derived
            // classes are what the commands call.
            OKCommand = new RelayCommand<object>(ExecuteOKCommand, CanExecuteOkCommand);
            CancelCommand = new DelegateCommand(ExecuteCancelCommand);
            HelpCommand = new DelegateCommand(ExecuteHelpCommand);            
        }
        #endregion

        #region INotifyPropertyChanged Members

        

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When info is omitted, CallerMemberName fills it with the caller's name, so calling
        /// NotifyPropertyChanged() from the setter of a property named Title raises the event for
        /// Title.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string info = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion


        #region Properties

        public DelegateCommand HelpCommand { get; private set; }


        /// <summary>
        /// When the object is instantiated it's automatically bound to the command
        /// </summary>
        public virtual void ExecuteHelpCommand(object parameter)
        {

        }

        public RelayCommand<object> OKCommand { get; private set; }



        /// <summary>
        /// What happens when the command is invoked
        /// </summary>
        public virtual void ExecuteOKCommand(object parameter)
        {
            
            if (OKAction != null)
            {
                OKAction();
            }
           

        }

        /// <summary>
        /// Whether the command can execute
        /// </summary>
        public virtual bool CanExecuteOkCommand(object parameter)
        {
            // Returning true keeps OK enabled at all times; a derived class can override this to
            // tie it to validation.
            return true;

        }


        public DelegateCommand CancelCommand { get; private set; }

        protected virtual void ExecuteCancelCommand(object parameter)
        {
            // With no CloseAction assigned, cancel does nothing.
            if(CloseAction != null)
            {
                CloseAction();
            }

        }

        public Action CloseAction { get; set; }

        public Action OKAction { get; set; }

     
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
    }
}
