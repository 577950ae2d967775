// Stand-in for DevExpress (not served by NuGet): DevExpress.Mvvm commands, IDelegateCommand and the ForEach extension.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using DevExpress.Mvvm.Native;

namespace DevExpress.Mvvm.Native
{
    public interface IDelegateCommand : ICommand
    {
        void RaiseCanExecuteChanged();
    }

    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }
    }
}

namespace DevExpress.Mvvm
{
    public abstract class CommandBase : IDelegateCommand
    {
        private readonly Func<object, bool> _canExecute;
        private EventHandler _handlers;
        private EventHandler _requery;

        // Every caller asks for CommandManager, so CanExecuteChanged always follows its requery.
        protected CommandBase(Func<object, bool> canExecute)
        {
            _canExecute = canExecute;
        }

        // Handlers are held here, so CommandManager's weak subscription cannot drop them.
        public event EventHandler CanExecuteChanged
        {
            add
            {
                _handlers += value;
                if (_requery == null)
                    CommandManager.RequerySuggested += _requery = (s, e) => _handlers?.Invoke(this, e);
            }
            remove { _handlers -= value; }
        }

        public virtual bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

        public abstract void Execute(object parameter);

        public void RaiseCanExecuteChanged() => CommandManager.InvalidateRequerySuggested();
    }

    public class DelegateCommand<T> : CommandBase
    {
        private readonly Action<T> _execute;

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute = null, bool? useCommandManager = null)
            : base(canExecute == null ? (Func<object, bool>)null : p => canExecute(Convert(p)))
        {
            _execute = execute;
        }

        public override void Execute(object parameter)
        {
            if (CanExecute(parameter))
                _execute(Convert(parameter));
        }

        /// <summary>
        /// A parameter that is not a T becomes default(T) in this stub, so a string "5" reaches a
        /// DelegateCommand&lt;int&gt; as 0; DevExpress tries to convert such a parameter to T
        /// first.
        /// </summary>
        private static T Convert(object parameter) => parameter is T value ? value : default(T);
    }

    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action execute, Func<bool> canExecute = null, bool? useCommandManager = null)
            : base(p => execute(), canExecute == null ? (Func<object, bool>)null : p => canExecute(), useCommandManager)
        {
        }
    }

    public class AsyncCommand : CommandBase
    {
        private readonly Func<Task> _execute;
        private readonly bool _allowMultipleExecution;

        public AsyncCommand(Func<Task> execute, Func<bool> canExecute = null, bool allowMultipleExecution = false, bool useCommandManager = true)
            : base(canExecute == null ? (Func<object, bool>)null : p => canExecute())
        {
            _execute = execute;
            _allowMultipleExecution = allowMultipleExecution;
        }

        /// <summary>
        /// IsExecuting raises no PropertyChanged in this stub, unlike DevExpress, whose
        /// AsyncCommand notifies bindings when IsExecuting changes, so a view bound to it here does
        /// not update.
        /// </summary>
        public bool IsExecuting { get; private set; }

        public override bool CanExecute(object parameter) => (_allowMultipleExecution || !IsExecuting) && base.CanExecute(parameter);

        // As the library does, a fault stays in the task and does not reach the dispatcher.
        public override void Execute(object parameter)
        {
            if (CanExecute(parameter))
                _ = ExecuteAsync();
        }

        private async Task ExecuteAsync()
        {
            IsExecuting = true;
            RaiseCanExecuteChanged();
            try
            {
                await _execute();
            }
            finally
            {
                IsExecuting = false;
                RaiseCanExecuteChanged();
            }
        }
    }
}
