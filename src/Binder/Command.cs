using System;
using System.Windows.Input;

namespace BelsaRen.Binder
{
    /// <summary>
    /// 执行一个 Action 的命令.
    /// </summary>
    public class Command : ICommand
    {
        private readonly Action _execute;

        public Command(Action execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute();
    }
}
