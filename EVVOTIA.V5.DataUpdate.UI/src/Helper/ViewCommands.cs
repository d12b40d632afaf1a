/*
 * Each attached property's change callback only hooks an event on the element. The handler reads
 * the property again when the event fires, so rebinding to another command takes effect with no
 * new subscription. Every command goes through Execute, which runs it only if CanExecute agrees.
 * Password keeps two-way sync in two halves. OnPasswordChanged pushes the bound value into the
 * box. A class handler on every PasswordBox pushes typed text back. Equality checks on both sides
 * stop the two from calling each other in a loop.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Syncfusion.UI.Xaml.Grid;

namespace EVVOTIA.V5.DataUpdate.UI.Helper
{
    /// <summary>
    /// Attached properties joining the views' events to the view models' commands: Loaded runs a
    /// command when the element is loaded, DropDownOpened when a combo box opens, and
    /// SelectionChanged (on a grid) runs its command with the grid each time its selected items
    /// change. Columns gives a grid the columns of its view model (a grid's Columns cannot be bound),
    /// Password a password box its text both ways (its Password cannot be bound).
    /// </summary>
    public static class ViewCommands
    {
        /// <summary>
        /// The default is null, so the first binding counts as a change and calls OnLoadedChanged,
        /// which subscribes.
        /// </summary>
        public static readonly DependencyProperty LoadedProperty = DependencyProperty.RegisterAttached(
            "Loaded", typeof(ICommand), typeof(ViewCommands), new PropertyMetadata(null, OnLoadedChanged));

        public static readonly DependencyProperty DropDownOpenedProperty = DependencyProperty.RegisterAttached(
            "DropDownOpened", typeof(ICommand), typeof(ViewCommands), new PropertyMetadata(null, OnDropDownOpenedChanged));

        public static readonly DependencyProperty SelectionChangedProperty = DependencyProperty.RegisterAttached(
            "SelectionChanged", typeof(ICommand), typeof(ViewCommands), new PropertyMetadata(null, OnSelectionChangedChanged));

        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.RegisterAttached(
            "Columns", typeof(IEnumerable<GridColumn>), typeof(ViewCommands), new PropertyMetadata(null, OnColumnsChanged));

        public static readonly DependencyProperty PasswordProperty = DependencyProperty.RegisterAttached(
            "Password", typeof(string), typeof(ViewCommands), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordChanged));

        /// <summary>
        /// Runs once, when ViewCommands is first used, for example by XAML reading
        /// PasswordProperty. From then on, every PasswordBox in the process raises
        /// OnPasswordBoxChanged.
        /// </summary>
        static ViewCommands()
        {
            EventManager.RegisterClassHandler(typeof(PasswordBox), PasswordBox.PasswordChangedEvent, new RoutedEventHandler(OnPasswordBoxChanged));
        }

        public static ICommand GetLoaded(DependencyObject element) { return (ICommand)element.GetValue(LoadedProperty); }

        public static void SetLoaded(DependencyObject element, ICommand value) { element.SetValue(LoadedProperty, value); }

        public static ICommand GetDropDownOpened(DependencyObject element) { return (ICommand)element.GetValue(DropDownOpenedProperty); }

        public static void SetDropDownOpened(DependencyObject element, ICommand value) { element.SetValue(DropDownOpenedProperty, value); }

        public static ICommand GetSelectionChanged(DependencyObject element) { return (ICommand)element.GetValue(SelectionChangedProperty); }

        public static void SetSelectionChanged(DependencyObject element, ICommand value) { element.SetValue(SelectionChangedProperty, value); }

        public static IEnumerable<GridColumn> GetColumns(DependencyObject element) { return (IEnumerable<GridColumn>)element.GetValue(ColumnsProperty); }

        public static void SetColumns(DependencyObject element, IEnumerable<GridColumn> value) { element.SetValue(ColumnsProperty, value); }

        public static string GetPassword(DependencyObject element) { return (string)element.GetValue(PasswordProperty); }

        public static void SetPassword(DependencyObject element, string value) { element.SetValue(PasswordProperty, value); }

        private static void OnLoadedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // This is a direct cast, so attaching Loaded to an element that is not a
            // FrameworkElement throws InvalidCastException.
            var element = (FrameworkElement)d;
            // Removing first keeps exactly one subscription when the command changes several
            // times. Removing a handler that is not subscribed does nothing.
            element.Loaded -= OnLoaded;
            element.Loaded += OnLoaded;
        }

        private static void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Reads the command when the event fires, so a null value just skips the call in
            // Execute.
            Execute(GetLoaded((DependencyObject)sender), null);
        }

        private static void OnDropDownOpenedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var comboBox = (ComboBox)d;
            comboBox.DropDownOpened -= OnDropDownOpened;
            comboBox.DropDownOpened += OnDropDownOpened;
        }

        private static void OnDropDownOpened(object sender, System.EventArgs e)
        {
            Execute(GetDropDownOpened((DependencyObject)sender), null);
        }

        private static void OnSelectionChangedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (SfDataGrid)d;
            // Subscribes only on the first non-null value. Later changes need nothing, because the
            // lambda looks up the current command on every selection change.
            if (e.OldValue == null)
            {
                // The grid itself is the command parameter, so the view model can read its
                // SelectedItems.
                grid.SelectedItems.CollectionChanged += (sender, args) => Execute(GetSelectionChanged(grid), grid);
            }
        }

        private static void OnColumnsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (SfDataGrid)d;
            // Replaces the grid's columns in the order the sequence gives them. A null value
            // leaves the grid with no columns.
            grid.Columns.Clear();
            foreach (var column in (IEnumerable<GridColumn>)e.NewValue ?? new GridColumn[0])
            {
                grid.Columns.Add(column);
            }
        }

        private static void OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var passwordBox = (PasswordBox)d;
            // Setting Password raises PasswordChanged and so calls OnPasswordBoxChanged. This
            // check ends that round trip. Example: typing "ab" sets the property to "ab", this
            // callback sees the box already holds "ab", and it writes nothing, so the caret stays
            // put.
            if (passwordBox.Password != (string)e.NewValue)
            {
                // A null bound value shows as an empty box.
                passwordBox.Password = (string)e.NewValue ?? string.Empty;
            }
        }

        private static void OnPasswordBoxChanged(object sender, RoutedEventArgs e)
        {
            var passwordBox = (PasswordBox)sender;
            // Boxes with no binding on Password are ignored, although the class handler sees them
            // too. The inequality check skips writes when the value is already equal.
            if (BindingOperations.IsDataBound(passwordBox, PasswordProperty) && GetPassword(passwordBox) != passwordBox.Password)
            {
                SetPassword(passwordBox, passwordBox.Password);
            }
        }

        private static void Execute(ICommand command, object parameter)
        {
            // If CanExecute returns false for this parameter, the event is dropped silently.
            if (command != null && command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }
    }
}
