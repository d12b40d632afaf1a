using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using EVVOTIA.V5.Shared.UI.BaseVM.Interface;

namespace EVVOTIA.V5.Shared.UI.BaseVM.ViewModel
{
    /// <summary>
    /// Raises PropertyChanged by name, by the calling member, or by a property expression.
    /// </summary>
    public class Notifier : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            OnPropertyChanged(((MemberExpression)property.Body).Member.Name);
        }
    }

    /// <summary>
    /// The Data Update view models' base, which raise by name and ask their view to close.
    /// </summary>
    public class ObservableObject : Notifier, ICloseable
    {
        public event EventHandler RequestClose;

        public void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }

        protected void CloseView()
        {
            RequestClose?.Invoke(this, EventArgs.Empty);
        }
    }
}
