/*
 * Stand-in for the host application's control library (ControlLibrary, Utilities.MVVM): the
 * dialogs, the numeric box and the MVVM base types that the driver's views and view models use,
 * written from those callers on plain WPF.
 */
using System;
using System.ComponentModel;
using System.Dynamic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ControlLibrary.Popups.MessageBox
{
    public enum MessageDialogResult { OK }

    public static class MessageDialog
    {
        public static MessageDialogResult ShowError(string message)
        {
            return ShowError(message, "Error");
        }

        public static MessageDialogResult ShowError(string message, string caption)
        {
            System.Windows.MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
            return MessageDialogResult.OK;
        }
    }
}

namespace ControlLibrary.Popups
{
    /// <summary>The host's progress window; the driver only hides it, and nothing here shows it.</summary>
    public static class ProgressBarDialog
    {
        public static bool IsShown { get; private set; }

        public static void Hide()
        {
            IsShown = false;
        }
    }
}

namespace ControlLibrary.TextBoxExtensions
{
    /// <summary>A text box that takes only numbers.</summary>
    public class NumericBox : TextBox
    {
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            e.Handled = !double.TryParse(Text.Remove(SelectionStart, SelectionLength).Insert(SelectionStart, e.Text), out _);
            base.OnPreviewTextInput(e);
        }
    }
}

namespace Utilities.MVVM
{
    /// <summary>A view model that creates its view and raises PropertyChanged by member name.</summary>
    public class MultiViewWorkspace<TView> : INotifyPropertyChanged where TView : FrameworkElement, new()
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public TView CreateView()
        {
            return new TView { DataContext = this };
        }

        /// <summary>Takes a selector such as o => o.Name and raises PropertyChanged for "Name".</summary>
        protected void OnPropertyChanged(Func<dynamic, object> selector)
        {
            var recorder = new MemberNameRecorder();
            selector(recorder);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(recorder.Name));
        }

        private class MemberNameRecorder : DynamicObject
        {
            public string Name { get; private set; }

            public override bool TryGetMember(GetMemberBinder binder, out object result)
            {
                Name = binder.Name;
                result = null;
                return true;
            }
        }
    }

    public class ObjectRelayCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Func<object, bool> canExecute;

        public ObjectRelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
