/*
 * Provides two window commands whose parameter must be the target Window: one closes it, the other
 * minimizes it. Any other parameter is ignored, both always report they can execute, and neither
 * raises CanExecuteChanged.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace InstHostWpf.Forms.Styles
{
    public class WindowCloseCommand : ICommand
    {
        public WindowCloseCommand()
        {
        }

        /// <summary>
        /// Always true, so bound controls stay enabled.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            var window = parameter as Window;
            window?.Close();
        }
    }

    public class WindowMinimizeCommand : ICommand
    {
        public WindowMinimizeCommand()
        {
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            var window = parameter as Window;
            if (window != null)
            {
                window.WindowState = WindowState.Minimized;
            }
        }
    }
}
