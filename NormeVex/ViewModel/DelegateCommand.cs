using System;
using System.Windows.Input;

namespace NormeVex.ViewModel
{
    /// <summary>
    /// A command that runs an action; one that needs a parameter can run only when it is given one.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly bool needsParameter;

        public DelegateCommand(Action<object> execute, bool needsParameter)
        {
            this.execute = execute;
            this.needsParameter = needsParameter;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => !needsParameter || parameter != null;

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
                execute(parameter);
        }
    }
}
