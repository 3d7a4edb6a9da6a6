// Stand-in for Prism.Commands (Prism is not served): commands that run a delegate.
using System;
using System.Windows.Input;

namespace Prism.Commands
{
    public class DelegateCommand : ICommand
    {
        readonly Action _execute;

        public DelegateCommand(Action execute)
        {
            _execute = execute;
        }

        /// <summary>
        /// Handlers are discarded and never called; Prism's DelegateCommand keeps and raises them.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute();
    }

    public class DelegateCommand<T> : ICommand
    {
        readonly Action<T> _execute;

        public DelegateCommand(Action<T> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute((T)parameter);
    }
}
