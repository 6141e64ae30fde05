// Replacement of MvvmCross (MvvmCross.Commands): commands over an action.
using System;
using System.Windows.Input;

namespace MvvmCross.Commands
{
    public interface IMvxCommand : ICommand
    {
    }

    public class MvxCommand : IMvxCommand
    {
        private readonly Action execute;

        public MvxCommand(Action execute)
        {
            this.execute = execute;
        }

        /// <summary>
        /// In this stub, handlers added here are dropped and CanExecute is always true; MvvmCross's
        /// MvxCommand accepts a canExecute function and raises this event.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => execute();
    }

    public class MvxCommand<T> : IMvxCommand
    {
        private readonly Action<T> execute;

        public MvxCommand(Action<T> execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        /// <summary>A null parameter gives default(T).</summary>
        public void Execute(object parameter) => execute(parameter == null ? default : (T)parameter);
    }
}
